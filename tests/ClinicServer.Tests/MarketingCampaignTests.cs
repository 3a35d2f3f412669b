using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.MarketingCampaignSection;
using HealthyPlusModel.PatientSection;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class MarketingCampaignTests(ApiFactory factory)
{
    private const string Api = "/MarketingCampaign/";
    private static readonly HttpClient gateway = new() { BaseAddress = new Uri("http://127.0.0.1:5091/") };
    private HttpClient client;

    private async Task<JsonElement> Get(string url) => await (await client.GetAsync(Api + url)).Json();
    private async Task<JsonElement> Post(string url, object body) => await (await client.PostAsJsonAsync(Api + url, body)).Json();
    private static async Task<JsonElement> Gateway(string url, object body = null) => await (await gateway.PostAsync(url, new StringContent(JsonSerializer.Serialize(body ?? new { }), Encoding.UTF8, "application/json"))).Json();
    private static string Id(JsonElement e) => e.GetProperty("instanceId").GetString();

    [Fact]
    public async Task Senders_LinkRelinkRefreshAndDelete()
    {
        client = await factory.SignIn();
        var instance = Id(await Post("startWhatsAppLink", new { name = "Front desk" }));
        Assert.StartsWith($"qr:{instance}", (await Get($"refreshWhatsAppQr/refreshWhatsAppQr/{instance}")).GetProperty("qr").GetString());
        var early = await client.PostAsJsonAsync(Api + "completeWhatsAppLink", new { instanceId = instance });
        Assert.Contains("not linked yet", await early.Content.ReadAsStringAsync());
        await Gateway($"instances/{instance}/scan", new { phone = "111" });
        Assert.Equal("connected", (await Post("checkWhatsAppLink", new { instanceId = instance })).GetProperty("state").GetString());
        var id = (await Post("completeWhatsAppLink", new { instanceId = instance })).GetProperty("clinicSmmSenderId").GetInt32();
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync(Api + "completeWhatsAppLink", new { instanceId = instance })).StatusCode);
        Assert.Contains((await Get("getSmmSenders")).EnumerateArray(), s => Id(s) == instance && s.GetProperty("mobile").GetString() == "111");

        await Gateway($"instances/{instance}/logout");
        Assert.Equal("disconnected", (await Get($"refreshSmmSenderConnection/refreshSmmSenderConnection/{id}")).GetProperty("connectionStatus").GetString());
        Assert.Equal(instance, Id(await Post("relinkWhatsApp", new { clinicSmmSenderId = id })));
        await Gateway($"instances/{instance}/scan", new { phone = "222" });
        Assert.Equal("222", (await Post("completeWhatsAppRelink", new { clinicSmmSenderId = id })).GetProperty("mobile").GetString());
        (await client.PutAsJsonAsync(Api + "editSmmSender", new { clinicSmmSenderId = id, name = "Desk", instanceId = instance })).EnsureSuccessStatusCode();

        var unknown = await client.GetAsync(Api + "refreshWhatsAppQr/refreshWhatsAppQr/nope");
        Assert.Equal((HttpStatusCode.BadRequest, true), (unknown.StatusCode, (await unknown.Content.ReadAsStringAsync()).Contains("not found")));
        (await client.DeleteAsync(Api + $"deleteSmmSender/deleteSmmSender/{id}")).EnsureSuccessStatusCode();
        Assert.Contains("Sender not found.", await (await client.DeleteAsync(Api + $"deleteSmmSender/deleteSmmSender/{id}")).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Campaigns_LaunchSendsToAudienceAndLogs()
    {
        client = await factory.SignIn();
        var instance = Id(await Gateway("instances"));
        await Gateway($"instances/{instance}/scan", new { phone = "1" });
        var sender = (await Post("insertSmmSender", new { name = "S", instanceId = instance })).GetProperty("clinicSmmSenderId").GetInt32();
        var companyId = Random.Shared.Next(100000, int.MaxValue);
        var mobiles = new[] { Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N"), null };
        factory.Db(db => { db.AddRange(mobiles.Select(m => new Patient { ClinicId = 1, FullName = "P", Mobile = m, CompanyId = companyId })); return db.SaveChanges(); });

        Assert.Equal(2, (await Post("PreviewAudience", new { companyId })).GetProperty("data").GetInt32());
        var campaign = await Post("Launch", new { name = "Offer" + companyId, message = "Hello", clinicSmmSenderId = sender, companyId });
        var id = campaign.GetProperty("marketingCampaignId").GetInt32();
        Assert.Equal((4, 2), (campaign.GetProperty("status").GetInt32(), campaign.GetProperty("sentCount").GetInt32()));
        var sent = await (await gateway.GetAsync($"messages?to={mobiles[0]}")).Json();
        Assert.Equal((instance, "Hello"), (Id(sent[0]), sent[0].GetProperty("text").GetString()));
        Assert.Equal(2, (await Post("SearchMessages", new { marketingCampaignId = id, status = 2 })).GetProperty("total").GetInt32());
        Assert.Equal(1, (await Post("Search", new { name = "Offer" + companyId })).GetProperty("total").GetInt32());
        Assert.Equal("Offer" + companyId, (await Get($"GetById/{id}")).GetProperty("name").GetString());
        Assert.Equal(["Launched for 2 patients", "Completed: 2 sent, 0 failed"], (await Get($"GetLogs/{id}/logs")).EnumerateArray().Select(l => l.GetProperty("text").GetString()));
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync(Api + "Launch", new { message = "x", clinicSmmSenderId = sender, companyId = -1 })).StatusCode);
    }
}
