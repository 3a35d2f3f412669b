/*
 * Tests the marketing campaign controller: linking WhatsApp senders, launching to an audience,
 * pausing, resuming and cancelling, clinic ratings, and patient-app banners. A separate gateway on
 * a fixed local port is called directly to simulate a QR scan or a logout, and to read which
 * messages were sent. SignIn points the client at the controller route, so tests use short action
 * names.
 */
using System.Text;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.ClinicUserSection;
using HealthyPlusModel.MarketingCampaignSection;

namespace ClinicServer.Tests;

[Collection("api")]
public class MarketingCampaignTests(ApiFactory factory)
{
    /// <summary>
    /// Shared by every test and never signed in; it talks to the gateway, not the API.
    /// </summary>
    static readonly HttpClient gateway = new() { BaseAddress = new Uri("http://127.0.0.1:5091/") };
    HttpClient client;

    async Task SignIn(string user = "admin", string password = ApiFactory.AdminPassword)
    {
        client = await factory.SignIn(user, password);
        // An absolute path replaces the base path, and the trailing slash lets relative names such
        // as "startWhatsAppLink" resolve under the controller.
        client.BaseAddress = new Uri(client.BaseAddress, "/MarketingCampaign/");
    }

    /// <summary>
    /// Returns the raw body, so error messages can be checked whatever the status.
    /// </summary>
    Task<string> Fail(string url, object body) => client.PostAsJsonAsync(url, body).Text();
    /// <summary>
    /// Sends an empty JSON object when no body is given.
    /// </summary>
    static async Task<JsonElement> Gateway(string url, object body = null) =>
        await (await gateway.PostAsync(url, new StringContent(JsonSerializer.Serialize(body ?? new { }), Encoding.UTF8, "application/json"))).Json();
    /// <summary>
    /// Joins one property of each array item with ", " so a whole list compares as one string.
    /// </summary>
    async Task<string> List(string url, string name = "text") => string.Join(", ", (await client.Get(url)).EnumerateArray().Select(e => e.Str(name)));

    [Fact]
    public async Task Senders_LinkRelinkRefreshAndDelete()
    {
        await SignIn();
        var instance = (await client.Post("startWhatsAppLink", new { name = "Desk" })).Str("instanceId");
        Assert.StartsWith($"qr:{instance}", (await client.Get($"refreshWhatsAppQr/refreshWhatsAppQr/{instance}")).Str("qr"));
        Assert.Contains("not found", await Fail("checkWhatsAppLink", new { instanceId = "nope" }));
        // Completing before the gateway has seen a scan is refused with a "not linked yet"
        // message.
        Assert.Contains("not linked yet", await Fail("completeWhatsAppLink", new { instanceId = instance }));
        // Simulates phone 111 scanning the QR; after that, check reports connected and completing
        // creates the sender.
        await Gateway($"instances/{instance}/scan", new { phone = "111" });
        Assert.Equal("connected", (await client.Post("checkWhatsAppLink", new { instanceId = instance })).Str("state"));
        var id = (await client.Post("completeWhatsAppLink", new { instanceId = instance })).Str("clinicSmmSenderId");
        Assert.Contains(id, await List("getSmmSenders", "clinicSmmSenderId"));
        // After the gateway logs the instance out, refreshing reports disconnected. Relinking
        // reuses the same instance, and a new scan from 222 becomes the sender's mobile.
        await Gateway($"instances/{instance}/logout");
        Assert.Equal("disconnected", (await client.Get($"refreshSmmSenderConnection/refreshSmmSenderConnection/{id}")).Str("connectionStatus"));
        Assert.Equal(instance, (await client.Post("relinkWhatsApp", new { clinicSmmSenderId = id })).Str("instanceId"));
        await Gateway($"instances/{instance}/scan", new { phone = "222" });
        Assert.Equal("222", (await client.Post("completeWhatsAppRelink", new { clinicSmmSenderId = id })).Str("mobile"));
        Assert.Equal("Front desk", (await client.Put("editSmmSender", new { clinicSmmSenderId = id, name = "Front desk", instanceId = instance })).Str("name"));
        Assert.Equal(200, await client.DeleteAsync($"deleteSmmSender/deleteSmmSender/{id}").Code());
        Assert.Contains("Sender not found.", await client.DeleteAsync($"deleteSmmSender/deleteSmmSender/{id}").Text());
    }

    [Fact]
    public async Task Launch_SendsToAudienceAndLogs()
    {
        await SignIn();
        // The instance is made and scanned directly on the gateway, then the sender is inserted
        // without the link flow.
        var instance = (await Gateway("instances")).Str("instanceId");
        await Gateway($"instances/{instance}/scan", new { phone = "1" });
        var sender = (await client.Post("insertSmmSender", new { name = "S", instanceId = instance })).Str("clinicSmmSenderId");
        // A random company id keeps this audience apart from patients left by other tests. The
        // three patients have two mobiles and one null, so the preview counts 2.
        var companyId = Random.Shared.Next(100000, int.MaxValue);
        foreach (var mobile in new[] { $"{companyId}", $"{companyId}b", null })
            factory.Add(new Patient { ClinicId = 1, Mobile = mobile, CompanyId = companyId });
        Assert.Equal("2", (await client.Post("PreviewAudience", new { companyId })).Str("data"));
        var id = (await client.Post("Launch", new { name = $"O{companyId}", message = "Hi", clinicSmmSenderId = sender, companyId })).Str("marketingCampaignId");
        // The first patient's mobile is the company id itself, so messages to that number show the
        // sender's instance and the campaign text.
        Assert.Equal($"{instance} Hi", (await gateway.Get($"messages?to={companyId}"))[0].Str("instanceId", "text"));
        // Both messages of the campaign are found under status 2.
        Assert.Equal(2, (await client.Post("SearchMessages", new { marketingCampaignId = id, status = 2 })).Int("total"));
        Assert.Equal(1, (await client.Post("Search", new { name = $"O{companyId}" })).Int("total"));
        Assert.Equal($"O{companyId}", (await client.Get($"GetById/{id}")).Str("name"));
        Assert.Equal("Launched for 2 patients, Completed: 2 sent, 0 failed", await List($"GetLogs/{id}/logs"));
    }

    [Fact]
    public async Task PauseResumeAndCancel_GateSending()
    {
        await SignIn();
        var mobile = Guid.NewGuid().ToString("N");
        // Seeds two running campaigns, each with one pending message to the same random mobile,
        // and keeps their campaign ids.
        var ids = new[] { 1, 2 }.Select(_ => factory.Add(new MarketingCampaignMessage { ClinicId = 1, Patient = new() { ClinicId = 1 }, Mobile = mobile,
            Status = MarketingCampaignMessageStatusEnum.Pending, MarketingCampaign = new() { ClinicId = 1, Message = "Hi", Status = MarketingCampaignStatusEnum.Running } }).MarketingCampaignId).ToArray();
        Task<int> Act(int id, string action) => client.PostAsync($"{action}/{id}/{action}", null).Code();
        // Pausing twice fails the second time, and the cancelled campaign cannot be resumed; only
        // the first is resumed.
        Assert.Equal("200 400 200 400 200", $"{await Act(ids[0], "pause")} {await Act(ids[0], "pause")} {await Act(ids[1], "cancel")} {await Act(ids[1], "resume")} {await Act(ids[0], "resume")}");
        // Exactly one message reaches the gateway for the shared mobile, and the cancelled
        // campaign's message is found under status 4.
        Assert.Equal(1, (await gateway.Get($"messages?to={mobile}")).GetArrayLength());
        Assert.Equal(1, (await client.Post("SearchMessages", new { marketingCampaignId = ids[1], status = 4 })).Int("total"));
        Assert.Equal("Paused, Resumed, Completed: 1 sent, 0 failed", await List($"GetLogs/{ids[0]}/logs"));
    }

    [Fact]
    public async Task Ratings_StatsOfTheCallersClinic()
    {
        var user = Guid.NewGuid().ToString("N");
        var userId = factory.CreateUser(user, "Pw@12345", true, (PartTypeEnum.MarketingCampaign, PermissionTypeEnum.ViewDetails));
        await SignIn(user, "Pw@12345");
        // The ratings must belong to the new user's clinic, which is read back from the database.
        var clinicId = factory.Db(db => db.Set<ClinicUser>().Find(userId).ClinicId);
        // Scores 5, 2 and 5 go to that clinic and 1 goes to clinic 1. The stats therefore show
        // count 3, average (5 + 2 + 5) / 3 = 4 and two ratings of 5, leaving the clinic-1 rating
        // out.
        foreach (var (score, index) in new[] { 5, 2, 5, 1 }.Select((n, i) => (n, i)))
            factory.Add(new ClinicRating { ClinicId = index < 3 ? clinicId : 1, Score = score, Date = DateTime.Today.AddDays(index) });
        var stats = await client.Get("getRatingStats");
        Assert.Equal("3 4 2", $"{stats.Str("count", "average")} {stats.GetProperty("byScore").Str("5")}");
        Assert.Equal("5, 2, 5", await List("getRatings", "score"));
    }

    [Fact]
    public async Task Banners_Crud()
    {
        await SignIn();
        var id = (await client.Post("insertBanner", new { title = "Spring", imageUrl = "a.png" })).Str("patientAppBannerId");
        await client.Put("editBanner", new { patientAppBannerId = id, title = "Summer" });
        Assert.Contains("Summer", await List("getBanners", "title"));
        Assert.Equal(200, await client.DeleteAsync($"deleteBanner/deleteBanner/{id}").Code());
    }
}
