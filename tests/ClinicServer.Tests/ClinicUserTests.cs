/*
 * Tests sign-in and account endpoints on the shared host: token issue, refresh and logout,
 * password change, photo upload, user search and permission checks. Users are seeded through the
 * factory under names used by no other test in this class, and each test signs in its own client.
 */
using System.Net;
using System.Net.Http.Json;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.ClinicUserSection;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class ClinicUserTests(ApiFactory factory)
{
    [Fact]
    public async Task SignIn_AnswersTokenAndRefusesWrongPassword()
    {
        var token = await factory.Token();
        // The seeded admin's token carries ClinicId "1".
        Assert.Equal("1", ApiFactory.Claim(token, "ClinicId"));
        var wrong = await factory.CreateClient().PostAsJsonAsync("/Token", new { userName = "admin", password = "wrong" });
        Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
        Assert.Contains("Invalid", await wrong.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task RefreshAndLogout_UseTheTokenCarriedInTheAccessToken()
    {
        // The refresh token comes from a claim inside the access token, not from a separate
        // response field.
        var refreshToken = ApiFactory.Claim(await factory.Token(), "RefreshToken");
        var client = factory.CreateClient();
        var refreshed = await client.PostAsJsonAsync("/Token/Refresh", new { refreshToken });
        Assert.NotEmpty(await refreshed.Content.ReadAsStringAsync());
        refreshed.EnsureSuccessStatusCode();
        var unknown = await client.PostAsJsonAsync("/Token/Refresh", new { refreshToken = "unknown" });
        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
        // An unknown refresh token gets the same logged-out answer.
        Assert.Contains("logged out", await unknown.Content.ReadAsStringAsync());
        (await client.PostAsJsonAsync("/Token/Logout", new { refreshToken })).EnsureSuccessStatusCode();
        // After logout, the same refresh token answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/Token/Refresh", new { refreshToken })).StatusCode);
    }

    [Fact]
    public async Task ChangePassword_ChecksTheOldPassword()
    {
        // The user gets no permissions, so ChangePassword is expected to need none.
        factory.CreateUser("changer", "first-pass");
        var client = await factory.SignIn("changer", "first-pass");
        var wrong = await client.PostAsJsonAsync("/ClinicUser/ChangePassword", new { oldPassword = "nope", newPassword = "second-pass" });
        Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
        (await client.PostAsJsonAsync("/ClinicUser/ChangePassword", new { oldPassword = "first-pass", newPassword = "second-pass" })).EnsureSuccessStatusCode();
        // SignIn throws if /Token rejects the new password, which makes this line the check.
        await factory.SignIn("changer", "second-pass");
    }

    [Fact]
    public async Task UpdatePhoto_StoresTheFileAndKeepsItsPath()
    {
        var userId = factory.CreateUser("photo", "photo-pass");
        var client = await factory.SignIn("photo", "photo-pass");
        // Three bytes sent as a file part named Photo with a file name.
        var form = new MultipartFormDataContent { { new ByteArrayContent([1, 2, 3]), "Photo", "me.png" } };
        (await client.PostAsync("/ClinicUser/UpdatePhoto", form)).EnsureSuccessStatusCode();
        var path = factory.Db(db => db.Set<ClinicUser>().Single(u => u.ClinicUserId == userId).PhotoPath);
        // PhotoPath must name a file, readable from the test process, that holds the same three
        // bytes.
        Assert.Equal([1, 2, 3], File.ReadAllBytes(path));
    }

    [Fact]
    public async Task SearchByTerm_MatchesNamesAndAddsIncludedIds()
    {
        var otherId = factory.CreateUser("zz-included", "pass-1");
        var client = await factory.SignIn();
        // The term matches "Administrator"; includeIds adds the other user even though its name
        // doesn't match.
        var users = await (await client.GetAsync($"/ClinicUser/SearchByTerm?term=Administ&includeIds={otherId}")).Json();
        // Sorting the names makes the comparison independent of answer order.
        Assert.Equal(["Administrator", "zz-included"], users.EnumerateArray().Select(u => u.GetProperty("name").GetString()).Order());
    }

    [Fact]
    public async Task Authorization_ForbidsWithoutTheListedPermission()
    {
        // The viewer holds only ViewList on DrugCompany, so that list answers 200 and DrugCategory
        // answers 403.
        factory.CreateUser("viewer", "viewer-pass", false, (PartTypeEnum.DrugCompany, PermissionTypeEnum.ViewList));
        var client = await factory.SignIn("viewer", "viewer-pass");
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/DrugCompany/getall")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("/DrugCategory/getall")).StatusCode);
    }
}
