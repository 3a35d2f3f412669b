/*
 * Drives the bundle API end to end. Sell signs in, saves a patient, creates a two-item bundle
 * through the API, sells it to the patient, and consumes one unit of the first item directly in
 * the database. Each test then calls further endpoints and compares space-joined answers against
 * one expected string. Call sends any "VERB /path" request with a JSON body and returns the raw
 * body, the status code when the call fails, or values picked by dotted paths. Add and Cash go
 * through the factory to seed rows and to sum money transactions.
 */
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
    /// <summary>
    /// Sell fills these and every test reads them, so Sell must run first; ids stay strings because
    /// they come straight from JSON text.
    /// </summary>
    private HttpClient client;
    private string patientId, bundleId, patientBundleId, firstItemId;

    private async Task<string> Call(string call, object body = null, string paths = "")
    {
        // The first word of call is the HTTP method and the second is the URL; when no body is
        // given, JsonContent.Create(null) sends a JSON null.
        var response = await client.SendAsync(new(new(call.Split(' ')[0]), call.Split(' ')[1]) { Content = JsonContent.Create(body) });
        // A failed call yields only its status, for example "400", so expected strings mix codes
        // and values.
        var text = response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : $"{(int)response.StatusCode}";
        // Each space-separated path walks the parsed root: "#" becomes the array length, a number
        // indexes an array, and any other step names a property; "bundleItems.0.bundleItemId"
        // takes the first item's id. JsonElement.ToString keeps numbers as written ("50.0") and
        // gives True/False for booleans. If the call failed and paths are given, the "400" text
        // parses as a number and any step on it throws.
        return paths == "" ? text : string.Join(" ", paths.Split(' ').Select(path => path.Split('.').Aggregate(JsonDocument.Parse(text).RootElement,
            (element, step) => step == "#" ? JsonSerializer.SerializeToElement(element.GetArrayLength())
                : int.TryParse(step, out var index) ? element[index] : element.GetProperty(step))));
    }
    /// <summary>
    /// Sums every transaction of that source whose type name equals the text, so callers pass enum
    /// names as strings.
    /// </summary>
    private decimal Cash(string sourceId, string type) => factory.Db(db => db.Set<ClinicMoneyTransaction>()
        .Where(x => x.SourceId == int.Parse(sourceId) && x.TransactionType.ToString() == type).Sum(x => x.Amount));
    /// <summary>
    /// The generated key is read from the property named after the entity type plus "Id", such as
    /// PatientId for Patient; "" comes back if nothing was saved.
    /// </summary>
    private string Add(object row) => factory.Db(db => db.Add(row).Context.SaveChanges() > 0 ? $"{db.Entry(row).Property(row.GetType().Name + "Id").CurrentValue}" : "");

    private async Task Sell()
    {
        client = await factory.SignIn();
        patientId = Add(new Patient { ClinicId = 1 });
        // Items cost 2×100 and 2×50, 300 in all. Naming the bundle after the patient id makes it
        // findable by that unique term.
        var ids = (await Call("POST /Bundle/insert", new { name = patientId, bundleItems = new[] { new { count = 2, price = 100 }, new { count = 2, price = 50 } } },
            "bundleId bundleItems.0.bundleItemId")).Split(' ');
        (bundleId, firstItemId) = (ids[0], ids[1]);
        patientBundleId = await Call("POST /PatientBundle/insert",
            new { clinicBranchId = 1, patientId, bundleId, price = 300, expiryDate = "2020-01-01" }, "patientBundleId");
        // One unit of the first item, priced 100, is consumed here, giving the consumed value of
        // 100 that Returns expects.
        Add(new PatientBundleConsuming { PatientBundleId = int.Parse(patientBundleId), BundleItemId = int.Parse(firstItemId), Count = 1 });
    }

    [Fact]
    public async Task Bundles()
    {
        await Sell();
        // A second bundle includes the first. The top-level search then finds one bundle for the
        // term, edit and delete of the included bundle answer 400, and RemoveLock answers true.
        await Call("POST /Bundle/insert", new { name = patientId, bundleItems = new[] { new { includedBundleId = bundleId } } });
        Assert.Equal("1 400 400 true", $"{await Call($"GET /Bundle/SearchByTerm?term={patientId}&topLevelOnly=true", null, "#")} " +
            $"{await Call("PUT /Bundle/edit", new { bundleId })} {await Call($"DELETE /Bundle/delete/{bundleId}")} " +
                $"{await Call($"GET /Bundle/RemoveLock/{bundleId}")}");
    }

    [Fact]
    public async Task PatientBundles()
    {
        await Sell();
        await Call("POST /PatientBundle/SetExpiredBundles");
        Assert.Equal("1 True", await Call("POST /PatientBundle/Search", new { patientId, isExpired = true }, "total data.0.isExpired"));
        // The HTML export must contain the patient id text inside a table cell.
        Assert.Contains($"<td>{patientId}</td>", await Call("POST /PatientBundle/ExportPatientBundleReport", new { patientId }));
    }

    [Fact]
    public async Task Payments()
    {
        await Sell();
        var id = await Call("POST /PatientBundlePayment/insert", new { patientBundleId, amount = 250 }, "patientBundlePaymentId");
        // After reallocating the 250 payment, the first item shows remaining 1 and the second item
        // shows paid 50.0, the part left after the first item's 200. Deleting through the package
        // endpoint answers 400, and the payment's cash total is still 250.
        Assert.Equal("1 50.0 400 250", $"{await Call($"GET /PatientBundle/FixPaymentAllocation/{patientBundleId}", null, "items.0.remaining items.1.paid")} " +
            $"{await Call($"DELETE /PatientMoneyPackage/DeleteBundlePaymentWithPackage/{id}")} {Cash(id, "PatientBundlePayment")}");
    }

    [Fact]
    public async Task Transfers()
    {
        await Sell();
        // Anonymous types accept with-expressions, so one template gives both transfer requests.
        var transfer = new { patientBundleId, bundleItemId = firstItemId, toPatientId = patientId, count = 2,
            patientBundleItemTransferConsumings = new[] { new { count = 1 } } };
        // The first transfer moves one of the first item's two units; with another already
        // consumed, a second transfer of two answers 400, and the saved transfer lists one
        // consuming row.
        await Call("POST /PatientBundleItemTransfer/insert", transfer with { count = 1 });
        Assert.Equal("400 1", $"{await Call("POST /PatientBundleItemTransfer/insert", transfer)} " +
            $"{await Call($"GET /PatientBundleItemTransfer/GetByPatientBundelId/{patientBundleId}/{firstItemId}", null, "0.patientBundleItemTransferConsumings.#")}");
    }

    [Fact]
    public async Task Returns()
    {
        await Sell();
        await Call("POST /PatientBundlePayment/insert", new { patientBundleId, amount = 300 });
        // Paid 300 minus consumed 100 leaves 200 refundable, so a return of 201 answers 400.
        Assert.Equal("300.0 100 200.0 400", $"{await Call($"GET /ReturnedPatientBundle/GetSettlementPreview/{patientBundleId}", null, "paid consumed refundable")} " +
            $"{await Call("POST /ReturnedPatientBundle/insert", new { patientBundleId, amount = 201 })}");
    }

    [Fact]
    public async Task Packages()
    {
        await Sell();
        var recordId = Add(new OperationRecord { ClinicId = 1, ClinicBranchId = 1, PatientId = int.Parse(patientId), Operation = new() { ClinicId = 1 }, Price = 100 });
        var packageId = await Call("POST /PatientMoneyPackage/insert", new { clinicBranchId = 1, patientId, amount = 500 }, "patientMoneyPackageId");
        var pay = new { patientMoneyPackageId = packageId, operationRecordId = recordId, patientBundleId, amount = 600 };
        // Paying 600 from a 500 package answers 400. Paying 100 toward the 100 operation record
        // and 150 toward the bundle succeed, and the later return of 50 leaves 500 - 100 - 150 -
        // 50 = 200. The package's own cash row stays 500.
        var answers = $"{await Call("POST /PatientMoneyPackage/PayWithPackage", pay)} " +
            $"{await Call("POST /PatientMoneyPackage/PayWithPackage", pay with { amount = 100 })} " +
                $"{await Call("POST /PatientMoneyPackage/PayBundleWithPackage", pay with { amount = 150 })}";
        await Call("POST /ReturnedPatientMoneyPackage/insert", new { patientMoneyPackageId = packageId, amount = 50 });
        Assert.Equal("400 true true 200 100 500", $"{answers} {await Call($"GET /PatientMoneyPackage/getbyid/{packageId}", null, "balance")} " +
            $"{factory.Db(db => db.Set<OperationRecord>().Find(int.Parse(recordId)).Paid):0} {Cash(packageId, "PatientMoneyPackage")}");
        // The bundle payment made from the package is found by package id; deleting it gives back
        // its 150, so the balance becomes 200 + 150 = 350.
        var paymentFromPackage = await Call($"GET /PatientBundlePayment/GetByPatientBundelPackageId/{packageId}", null, "0.patientBundlePaymentId 0.amount");
        Assert.EndsWith(" 150", paymentFromPackage);
        await Call($"DELETE /PatientMoneyPackage/DeleteBundlePaymentWithPackage/{paymentFromPackage.Split(' ')[0]}");
        Assert.Equal(350m, decimal.Parse(await Call($"GET /PatientMoneyPackage/getbyid/{packageId}", null, "balance")));
    }
}
