using System.Net.Http.Json;
using System.Text.Json;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.PatientSection;
using HealthyPlusModel.PatientSection.PatientBundleSection;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class BundleTests(ApiFactory factory)
{
    private HttpClient c;
    private int pat, b, pb, i1;

    private async Task<string> S(string call, object body = null)
    {
        var r = await c.SendAsync(new(new(call.Split(' ')[0]), call.Split(' ')[1]) { Content = body == null ? null : JsonContent.Create(body) });
        return r.IsSuccessStatusCode ? await r.Content.ReadAsStringAsync() : $"{(int)r.StatusCode}";
    }
    private async Task<JsonElement> J(string call, object body = null) => JsonDocument.Parse(await S(call, body)).RootElement;
    private static string F(JsonElement e, string p) => string.Join(" ", p.Split(' ').Select(n => e.GetProperty(n) is var v && v.ValueKind == JsonValueKind.Number ? v.GetDecimal().ToString("0.##") : $"{v}"));
    private async Task<string> Items() => string.Join(" ", (await J($"GET /PatientBundle/FixPaymentAllocation/{pb}")).GetProperty("items").EnumerateArray().Select(i => F(i, "remaining paid")));
    private string Cash(int id, string t) => factory.Db(db => db.Set<ClinicMoneyTransaction>().Where(x => x.SourceId == id && x.TransactionType.ToString() == t).Sum(x => x.Amount)).ToString("0.##");

    private async Task Sell()
    {
        c = await factory.SignIn();
        pat = factory.Db(db => { var p = new Patient { ClinicId = 1, FullName = "Offer" }; db.Add(p); db.SaveChanges(); return p.PatientId; });
        var bundle = await J("POST /Bundle/insert", new { name = "Offer" + pat, bundleItems = new[] { new { count = 2, price = 100 }, new { count = 2, price = 50 } } });
        (b, i1) = (bundle.GetProperty("bundleId").GetInt32(), bundle.GetProperty("bundleItems")[0].GetProperty("bundleItemId").GetInt32());
        pb = (await J("POST /PatientBundle/insert", new { clinicBranchId = 1, patientId = pat, bundleId = b, price = 300, expiryDate = "2020-01-01" })).GetProperty("patientBundleId").GetInt32();
        factory.Db(db => db.Add(new PatientBundleConsuming { PatientBundleId = pb, BundleItemId = i1, Count = 1 }).Context.SaveChanges());
    }

    [Fact]
    public async Task Bundles_NestedSearchLock()
    {
        await Sell();
        await S("POST /Bundle/insert", new { name = "Offer" + pat + "x", bundleItems = new[] { new { includedBundleId = b, count = 1 } } });
        var edit = new { bundleId = b, name = "Offer" + pat, price = 9 };
        Assert.Equal("1 2 400 true 9", $"{(await J($"GET /Bundle/SearchByTerm?term=offer{pat}&topLevelOnly=true")).GetArrayLength()} {F(await J("POST /Bundle/Search", new { name = "Offer" + pat, recordPerPage = 9 }), "total")} {await S("PUT /Bundle/edit", edit)} {await S($"GET /Bundle/RemoveLock/{b}")} {F(await J("PUT /Bundle/edit", edit), "price")}");
    }

    [Fact]
    public async Task PatientBundles_ItemsSearchExpireExport()
    {
        await Sell();
        await S("POST /PatientBundle/SetExpiredBundles");
        Assert.Equal("1 0 2 0 1", $"{await Items()} {F(await J("POST /PatientBundle/Search", new { patientId = pat, isExpired = true }), "total")}");
        Assert.Contains("Offer" + pat, await S("POST /PatientBundle/ExportPatientBundleReport", new { patientId = pat }));
    }

    [Fact]
    public async Task Payments_CashSpreadDelete()
    {
        await Sell();
        var id = (await J("POST /PatientBundlePayment/insert", new { patientBundleId = pb, amount = 150 })).GetProperty("patientBundlePaymentId").GetInt32();
        await S("PUT /PatientBundlePayment/edit", new { patientBundlePaymentId = id, patientBundleId = pb, amount = 250 });
        Assert.Equal("1 200 2 50 1 250", $"{await Items()} {(await J($"GET /PatientBundlePayment/GetByPatientBundelId/{pb}")).GetArrayLength()} {Cash(id, "PatientBundlePayment")}");
        await S($"DELETE /PatientBundlePayment/delete/{id}");
        Assert.Equal("1 0 2 0 0", $"{await Items()} {Cash(id, "PatientBundlePayment")}");
    }

    [Fact]
    public async Task Transfers_CappedByRemaining()
    {
        await Sell();
        var t = new { patientBundleId = pb, bundleItemId = i1, toPatientId = pat, count = 2, patientBundleItemTransferConsumings = new[] { new { count = 1 } } };
        Assert.Equal("400", await S("POST /PatientBundleItemTransfer/insert", t));
        await S("POST /PatientBundleItemTransfer/insert", t with { count = 1 });
        Assert.Equal("1 1 0 0 2 0", $"{(await J($"GET /PatientBundleItemTransfer/GetByPatientBundelId/{pb}/{i1}"))[0].GetProperty("patientBundleItemTransferConsumings").GetArrayLength()} {F(await J("POST /PatientBundleItemTransfer/Search", new { toPatientId = pat }), "total")} {await Items()}");
    }

    [Fact]
    public async Task Returns_CappedByRefundable()
    {
        await Sell();
        await S("POST /PatientBundlePayment/insert", new { patientBundleId = pb, amount = 300 });
        Assert.Equal("300 100 200 400 404", $"{F(await J($"GET /ReturnedPatientBundle/GetSettlementPreview/{pb}"), "paid consumed refundable")} {await S("POST /ReturnedPatientBundle/insert", new { patientBundleId = pb, amount = 201 })} {await S("GET /ReturnedPatientBundle/GetSettlementPreview/0")}");
        var id = (await J("POST /ReturnedPatientBundle/insert", new { patientBundleId = pb, amount = 200 })).GetProperty("returnedPatientBundleId").GetInt32();
        Assert.Equal("-200", Cash(id, "ReturnedPatientBundle"));
    }

    [Fact]
    public async Task Packages_BalancePayReturn()
    {
        await Sell();
        var rec = factory.Db(db => { var r = new OperationRecord { ClinicId = 1, ClinicBranchId = 1, PatientId = pat, Operation = new() { ClinicId = 1, Name = "x" }, Price = 100 }; db.Add(r); db.SaveChanges(); return r.OperationRecordId; });
        var pk = (await J("POST /PatientMoneyPackage/insert", new { clinicBranchId = 1, patientId = pat, amount = 500 })).GetProperty("patientMoneyPackageId").GetInt32();
        var pay = new { patientMoneyPackageId = pk, operationRecordId = rec, patientBundleId = pb, amount = 600 };
        var ret = new { patientMoneyPackageId = pk, amount = 301 };
        Assert.Equal("400", await S("POST /PatientMoneyPackage/PayWithPackage", pay));
        await S("POST /PatientMoneyPackage/PayWithPackage", pay with { amount = 100 });
        await S("POST /PatientMoneyPackage/PayBundleWithPackage", pay with { amount = 150 });
        var bp = (await J($"GET /PatientBundlePayment/GetByPatientBundelPackageId/{pk}"))[0].GetProperty("patientBundlePaymentId").GetInt32();
        var mid = $"{F(await J($"GET /PatientMoneyPackage/getbyid/{pk}"), "balance")} {factory.Db(db => db.Set<OperationRecord>().Find(rec).Paid):0}";
        await S($"DELETE /PatientMoneyPackage/DeleteBundlePaymentWithPackage/{bp}");
        await S("PUT /PatientMoneyPackage/edit", new { patientMoneyPackageId = pk, clinicBranchId = 1, patientId = pat, amount = 400 });
        Assert.Equal("250 100 400 400", $"{mid} {await S("POST /ReturnedPatientMoneyPackage/insert", ret)} {Cash(pk, "PatientMoneyPackage")}");
        await S("POST /ReturnedPatientMoneyPackage/insert", ret with { amount = 100 });
        Assert.Equal("200", F(await J($"GET /PatientMoneyPackage/getbyid/{pk}"), "balance"));
    }
}
