using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.ClinicUserSection;
using HealthyPlusModel.MarketingCampaignSection;
using HealthyPlusModel.PatientSection;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class MarketingCampaignTests(ApiFactory factory)
{
    private static readonly HttpClient gateway = new() { BaseAddress = new Uri("http://127.0.0.1:5091/") };
    private HttpClient client;

    private async Task SignIn(string user = "admin", string password = ApiFactory.AdminPassword)
    {
        client = await factory.SignIn(user, password);
        client.BaseAddress = new Uri(client.BaseAddress, "/MarketingCampaign/");
    }

    private async Task<JsonElement> Get(string url) => await (await client.GetAsync(url)).Json();
    private async Task<JsonElement> Post(string url, object body) => await (await client.PostAsJsonAsync(url, body)).Json();
    private async Task<string> Fail(string url, object body) => await (await client.PostAsJsonAsync(url, body)).Content.ReadAsStringAsync();
    private static async Task<JsonElement> Gateway(string url, object body = null) =>
        await (await gateway.PostAsync(url, new StringContent(JsonSerializer.Serialize(body ?? new { }), Encoding.UTF8, "application/json"))).Json();
    private static string P(JsonElement e, string name) => e.GetProperty(name).ToString();
    private async Task<IEnumerable<string>> List(string url, string name = "text") => (await Get(url)).EnumerateArray().Select(e => P(e, name));

    [Fact]
    public async Task Senders_LinkRelinkRefreshAndDelete()
    {
        await SignIn();
        var instance = P(await Post("startWhatsAppLink", new { name = "Desk" }), "instanceId");
        Assert.StartsWith($"qr:{instance}", P(await Get($"refreshWhatsAppQr/refreshWhatsAppQr/{instance}"), "qr"));
        Assert.Contains("not found", await Fail("checkWhatsAppLink", new { instanceId = "nope" }));
        Assert.Contains("not linked yet", await Fail("completeWhatsAppLink", new { instanceId = instance }));
        await Gateway($"instances/{instance}/scan", new { phone = "111" });
        Assert.Equal("connected", P(await Post("checkWhatsAppLink", new { instanceId = instance }), "state"));
        var id = P(await Post("completeWhatsAppLink", new { instanceId = instance }), "clinicSmmSenderId");
        Assert.Contains(id, await List("getSmmSenders", "clinicSmmSenderId"));

        await Gateway($"instances/{instance}/logout");
        Assert.Equal("disconnected", P(await Get($"refreshSmmSenderConnection/refreshSmmSenderConnection/{id}"), "connectionStatus"));
        Assert.Equal(instance, P(await Post("relinkWhatsApp", new { clinicSmmSenderId = id }), "instanceId"));
        await Gateway($"instances/{instance}/scan", new { phone = "222" });
        Assert.Equal("222", P(await Post("completeWhatsAppRelink", new { clinicSmmSenderId = id }), "mobile"));
        (await client.DeleteAsync($"deleteSmmSender/deleteSmmSender/{id}")).EnsureSuccessStatusCode();
        Assert.Contains("Sender not found.", await (await client.DeleteAsync($"deleteSmmSender/deleteSmmSender/{id}")).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Launch_SendsToAudienceAndLogs()
    {
        await SignIn();
        var instance = P(await Gateway("instances"), "instanceId");
        await Gateway($"instances/{instance}/scan", new { phone = "1" });
        var sender = P(await Post("insertSmmSender", new { name = "S", instanceId = instance }), "clinicSmmSenderId");
        var companyId = Random.Shared.Next(100000, int.MaxValue);
        var mobiles = new[] { $"{companyId}", $"{companyId}b", null };
        factory.Db(db => { db.AddRange(mobiles.Select(m => new Patient { ClinicId = 1, Mobile = m, CompanyId = companyId })); return db.SaveChanges(); });

        Assert.Equal("2", P(await Post("PreviewAudience", new { companyId }), "data"));
        var id = P(await Post("Launch", new { name = $"O{companyId}", message = "Hi", clinicSmmSenderId = sender, companyId }), "marketingCampaignId");
        var sent = (await (await gateway.GetAsync($"messages?to={mobiles[0]}")).Json())[0];
        Assert.Equal((instance, "Hi"), (P(sent, "instanceId"), P(sent, "text")));
        Assert.Equal("2", P(await Post("SearchMessages", new { marketingCampaignId = id, status = 2 }), "total"));
        Assert.Equal("2", P(await Get($"GetById/{id}"), "sentCount"));
        Assert.Equal("1", P(await Post("Search", new { name = $"O{companyId}" }), "total"));
        Assert.Equal(["Launched for 2 patients", "Completed: 2 sent, 0 failed"], await List($"GetLogs/{id}/logs"));
    }

    [Fact]
    public async Task PauseResumeAndCancel_GateSending()
    {
        await SignIn();
        var mobile = Guid.NewGuid().ToString("N");
        var messages = new[] { 1, 2 }.Select(_ => new MarketingCampaignMessage { ClinicId = 1, Patient = new() { ClinicId = 1 }, Mobile = mobile,
            Status = MarketingCampaignMessageStatusEnum.Pending, MarketingCampaign = new() { ClinicId = 1, Message = "Hi", Status = MarketingCampaignStatusEnum.Running } }).ToList();
        factory.Db(db => { db.AddRange(messages); return db.SaveChanges(); });
        var ids = messages.Select(m => m.MarketingCampaignId).ToArray();
        async Task<HttpStatusCode> Act(int id, string action) => (await client.PostAsync($"{action}/{id}/{action}", null)).StatusCode;
        Assert.Equal([HttpStatusCode.OK, HttpStatusCode.BadRequest], [await Act(ids[0], "pause"), await Act(ids[0], "pause")]);
        Assert.Equal([HttpStatusCode.OK, HttpStatusCode.BadRequest], [await Act(ids[1], "cancel"), await Act(ids[1], "resume")]);
        Assert.Equal(HttpStatusCode.OK, await Act(ids[0], "resume"));
        Assert.Equal(1, (await (await gateway.GetAsync($"messages?to={mobile}")).Json()).GetArrayLength());
        Assert.Equal("1", P(await Post("SearchMessages", new { marketingCampaignId = ids[1], status = 4 }), "total"));
        Assert.Equal(["Paused", "Resumed", "Completed: 1 sent, 0 failed"], await List($"GetLogs/{ids[0]}/logs"));
    }

    [Fact]
    public async Task Ratings_StatsOfTheCallersClinic()
    {
        var user = Guid.NewGuid().ToString("N");
        var userId = factory.CreateUser(user, "Pw@12345", true, (PartTypeEnum.MarketingCampaign, PermissionTypeEnum.ViewDetails));
        await SignIn(user, "Pw@12345");
        factory.Db(db =>
        {
            var clinicId = db.Set<ClinicUser>().Find(userId).ClinicId;
            db.AddRange(new[] { 5, 2, 5, 1 }.Select((n, i) => new ClinicRating { ClinicId = i < 3 ? clinicId : 1, Score = n, Date = DateTime.Today.AddDays(i) }));
            return db.SaveChanges();
        });
        var stats = await Get("getRatingStats");
        Assert.Equal(("3", "4", "2"), (P(stats, "count"), P(stats, "average"), P(stats.GetProperty("byScore"), "5")));
        Assert.Equal(["5", "2", "5"], await List("getRatings", "score"));
    }

    [Fact]
    public async Task Banners_Crud()
    {
        await SignIn();
        var id = P(await Post("insertBanner", new { title = "Spring", imageUrl = "a.png", link = "https://x" }), "patientAppBannerId");
        (await client.PutAsJsonAsync("editBanner", new { patientAppBannerId = id, title = "Summer" })).EnsureSuccessStatusCode();
        Assert.Contains("Summer", await List("getBanners", "title"));
        (await client.DeleteAsync($"deleteBanner/deleteBanner/{id}")).EnsureSuccessStatusCode();
    }
}
