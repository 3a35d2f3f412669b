using System.Net.Http.Json;
using System.Text.Json;
using HealthyPlusModel.PatientSection;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class BundleTests(ApiFactory factory)
{
    private HttpClient c;
    private int pat, b, pb, i1, i2;

    private async Task<string> S(string call, object body = null)
    {
        var r = await c.SendAsync(new(new(call[..call.IndexOf(' ')]), call[(call.IndexOf(' ') + 1)..]) { Content = body == null ? null : JsonContent.Create(body) });
        return r.IsSuccessStatusCode ? await r.Content.ReadAsStringAsync() : ((int)r.StatusCode).ToString();
    }
    private async Task<JsonElement> J(string call, object body = null) => JsonDocument.Parse(await S(call, body)).RootElement;
    private static string V(JsonElement e, string p) => string.Join(" ", p.Split(' ').Select(n => e.GetProperty(n)));
    private async Task<string> Items() => string.Join(" ", (await J($"GET /PatientBundle/getbyid/{pb}")).GetProperty("items").EnumerateArray().Select(i => V(i, "remaining paid")));

    private async Task Sell(object consumings = null)
    {
        c = await factory.SignIn();
        pat = factory.Db(db => { var p = new Patient { ClinicId = 1, FullName = "Offer" }; db.Add(p); db.SaveChanges(); return p.PatientId; });
        var bundle = await J("POST /Bundle/insert", new { name = "Offer" + pat, bundleItems = new[] { new { count = 2, price = 100 }, new { count = 2, price = 50 } } });
        b = bundle.GetProperty("bundleId").GetInt32();
        (i1, i2) = (bundle.GetProperty("bundleItems")[0].GetProperty("bundleItemId").GetInt32(), bundle.GetProperty("bundleItems")[1].GetProperty("bundleItemId").GetInt32());
        pb = (await J("POST /PatientBundle/insert", new { clinicBranchId = 1, patientId = pat, bundleId = b, price = 300, expiryDate = "2020-01-01",
            patientBundleConsumings = consumings ?? new[] { new { bundleItemId = i1, count = 1 } } })).GetProperty("patientBundleId").GetInt32();
    }

    [Fact]
    public async Task Bundles_NestedSearchLock()
    {
        await Sell();
        var outer = await S("POST /Bundle/insert", new { name = "Offer" + pat + "x", bundleItems = new[] { new { includedBundleId = b, count = 1 } } });
        var edit = new { bundleId = b, name = "Offer" + pat, price = 9 };
        Assert.Equal($"1 2 400 true", $"{(await J($"GET /Bundle/SearchByTerm?term=offer{pat}&topLevelOnly=true")).GetArrayLength()} {V(await J("POST /Bundle/Search", new { name = "Offer" + pat, recordPerPage = 9 }), "total")} {await S("PUT /Bundle/edit", edit)} {await S($"GET /Bundle/RemoveLock/{b}")}");
        Assert.Equal("9", V(await J("PUT /Bundle/edit", edit), "price"));
    }
}
