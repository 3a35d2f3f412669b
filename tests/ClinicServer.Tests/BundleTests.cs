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
    private HttpClient client;
    private string pat, b, pb, i1;

    private async Task<string> S(string call, object body = null, string p = "")
    {
        var r = await client.SendAsync(new(new(call.Split(' ')[0]), call.Split(' ')[1]) { Content = JsonContent.Create(body) });
        var s = r.IsSuccessStatusCode ? await r.Content.ReadAsStringAsync() : $"{(int)r.StatusCode}";
        return p == "" ? s : string.Join(" ", p.Split(' ').Select(n => n.Split('.').Aggregate(JsonDocument.Parse(s).RootElement,
            (x, k) => k == "#" ? JsonSerializer.SerializeToElement(x.GetArrayLength()) : int.TryParse(k, out var i) ? x[i] : x.GetProperty(k))));
    }
    private decimal Cash(string id, string t) => factory.Db(db => db.Set<ClinicMoneyTransaction>().Where(x => x.SourceId == int.Parse(id) && x.TransactionType.ToString() == t).Sum(x => x.Amount));
    private string Add(object row) => factory.Db(db => db.Add(row).Context.SaveChanges() > 0 ? $"{db.Entry(row).Property(row.GetType().Name + "Id").CurrentValue}" : "");

    private async Task Sell()
    {
        client = await factory.SignIn();
        pat = Add(new Patient { ClinicId = 1 });
        var a = (await S("POST /Bundle/insert", new { name = pat, bundleItems = new[] { new { count = 2, price = 100 }, new { count = 2, price = 50 } } }, "bundleId bundleItems.0.bundleItemId")).Split(' ');
        (b, i1) = (a[0], a[1]);
        pb = await S("POST /PatientBundle/insert", new { clinicBranchId = 1, patientId = pat, bundleId = b, price = 300, expiryDate = "2020-01-01" }, "patientBundleId");
        Add(new PatientBundleConsuming { PatientBundleId = int.Parse(pb), BundleItemId = int.Parse(i1), Count = 1 });
    }

    [Fact]
    public async Task Bundles()
    {
        await Sell();
        await S("POST /Bundle/insert", new { name = pat, bundleItems = new[] { new { includedBundleId = b } } });
        Assert.Equal("1 400 400 true", $"{await S($"GET /Bundle/SearchByTerm?term={pat}&topLevelOnly=true", null, "#")} {await S("PUT /Bundle/edit", new { bundleId = b })} {await S($"DELETE /Bundle/delete/{b}")} {await S($"GET /Bundle/RemoveLock/{b}")}");
    }

    [Fact]
    public async Task PatientBundles()
    {
        await Sell();
        await S("POST /PatientBundle/SetExpiredBundles");
        Assert.Equal("1 True", await S("POST /PatientBundle/Search", new { patientId = pat, isExpired = true }, "total data.0.isExpired"));
        Assert.Contains($"<td>{pat}</td>", await S("POST /PatientBundle/ExportPatientBundleReport", new { patientId = pat }));
    }

    [Fact]
    public async Task Payments()
    {
        await Sell();
        var id = await S("POST /PatientBundlePayment/insert", new { patientBundleId = pb, amount = 250 }, "patientBundlePaymentId");
        Assert.Equal("1 50.0 250", $"{await S($"GET /PatientBundle/FixPaymentAllocation/{pb}", null, "items.0.remaining items.1.paid")} {Cash(id, "PatientBundlePayment")}");
    }

    [Fact]
    public async Task Transfers()
    {
        await Sell();
        var t = new { patientBundleId = pb, bundleItemId = i1, toPatientId = pat, count = 2, patientBundleItemTransferConsumings = new[] { new { count = 1 } } };
        await S("POST /PatientBundleItemTransfer/insert", t with { count = 1 });
        Assert.Equal("400 1", $"{await S("POST /PatientBundleItemTransfer/insert", t)} {await S($"GET /PatientBundleItemTransfer/GetByPatientBundelId/{pb}/{i1}", null, "0.patientBundleItemTransferConsumings.#")}");
    }

    [Fact]
    public async Task Returns()
    {
        await Sell();
        await S("POST /PatientBundlePayment/insert", new { patientBundleId = pb, amount = 300 });
        Assert.Equal("300.0 100 200.0 400", $"{await S($"GET /ReturnedPatientBundle/GetSettlementPreview/{pb}", null, "paid consumed refundable")} {await S("POST /ReturnedPatientBundle/insert", new { patientBundleId = pb, amount = 201 })}");
    }

    [Fact]
    public async Task Packages()
    {
        await Sell();
        var rec = Add(new OperationRecord { ClinicId = 1, ClinicBranchId = 1, PatientId = int.Parse(pat), Operation = new() { ClinicId = 1 }, Price = 100 });
        var pk = await S("POST /PatientMoneyPackage/insert", new { clinicBranchId = 1, patientId = pat, amount = 500 }, "patientMoneyPackageId");
        var pay = new { patientMoneyPackageId = pk, operationRecordId = rec, patientBundleId = pb, amount = 600 };
        var r = $"{await S("POST /PatientMoneyPackage/PayWithPackage", pay)} {await S("POST /PatientMoneyPackage/PayWithPackage", pay with { amount = 100 })} {await S("POST /PatientMoneyPackage/PayBundleWithPackage", pay with { amount = 150 })}";
        await S("POST /ReturnedPatientMoneyPackage/insert", new { patientMoneyPackageId = pk, amount = 50 });
        Assert.Equal("400 true true 200 100 500", $"{r} {await S($"GET /PatientMoneyPackage/getbyid/{pk}", null, "balance")} {factory.Db(db => db.Set<OperationRecord>().Find(int.Parse(rec)).Paid):0} {Cash(pk, "PatientMoneyPackage")}");
        var paymentFromPackage = await S($"GET /PatientBundlePayment/GetByPatientBundelPackageId/{pk}", null, "0.patientBundlePaymentId 0.amount");
        Assert.EndsWith(" 150", paymentFromPackage);
        await S($"DELETE /PatientMoneyPackage/DeleteBundlePaymentWithPackage/{paymentFromPackage.Split(' ')[0]}");
        Assert.Equal(350m, decimal.Parse(await S($"GET /PatientMoneyPackage/getbyid/{pk}", null, "balance")));
    }
}
