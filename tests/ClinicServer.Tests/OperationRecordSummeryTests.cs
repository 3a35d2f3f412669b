/*
 * Seeds records, expenses, patient payments, packages, bundles and stock straight into the
 * database through the factory, then checks the totals the statistics, summary and consumable
 * endpoints report. Each source gets a distinct amount on its own date, so every expected number
 * points to one source.
 */
using HealthyPlusModel.ExpenseSection;
using HealthyPlusModel.PatientSection.PatientBundleSection;
using HealthyPlusModel.PatientSection.PatientPackageSection;
using HealthyPlusModel.StockTransactionSection;
using HealthyPlusModel.StockTransactionSection.Sales;

namespace ClinicServer.Tests;

[Collection("api")]
public class OperationRecordSummeryTests(ApiFactory fixture) : ApiTest(fixture)
{
    /// <summary>
    /// Every record nets 90 (price 100 less discount 10), gets a new patient and falls on the given
    /// day of May 2031.
    /// </summary>
    private static OperationRecord Record(int paid, Operation operation, int day = 2) =>
        new() { ClinicId = 1, Date = new(2031, 5, day), Price = 100, Discount = 10, Paid = paid, Patient = new(), Operation = operation };

    [Fact]
    public async Task Summaries()
    {
        var operation = new Operation();
        factory.Add(new Expense { ClinicId = 1, ClinicBranchId = 1, Amount = 7, Date = new(2031, 5, 2), ExpenseCategory = new() });
        // Both records share one operation instance and are saved together, one unpaid and one
        // with 30 paid.
        factory.Db(db => db.Add(Record(0, operation)).Context.Add(Record(30, operation)).Context.SaveChanges());
        var (filter, statisticsRoute, summeryRoute) = (new { dateFrom = "2031-05-02" }, "/OperationRecordStatistics/", "/OperationRecordSummery/");
        // Remaining is 150 = (90 − 0) + (90 − 30).
        Assert.Equal("2 150", (await client.Post(statisticsRoute + "Search", filter))[0].Str("count", "remaining"));
        Assert.Contains("150", await client.PostAsJsonAsync(statisticsRoute + "OperationRecordStatisticsReport", filter).Text());
        // Task.WhenAll keeps the input order, so the joined totals line up with the two names.
        // Only the unpaid record counts as having no payment (90), and the expense is 7.
        Assert.Equal("90 7", string.Join(" ", await Task.WhenAll("OperationRecordsWithNoPayment ExpensesSummery".Split(' ')
            .Select(async summery => (await client.Post(summeryRoute + summery, filter)).Str("total")))));
    }

    [Fact]
    public async Task Summaries_TotalEachSourceForTheFilter()
    {
        var date = new DateTime(2032, 7, 7);
        var record = factory.Add(new OperationRecord { ClinicId = 1, ClinicBranchId = 1, Date = date, Price = 100, Paid = 1, Patient = new() { ClinicId = 1 }, Operation = new() });
        factory.Add(new PatientMoneyTransaction { ClinicId = 1, ClinicBranchId = 1, PatientId = record.PatientId, Amount = 11, Date = date });
        var package = factory.Add(new PatientMoneyPackage { ClinicId = 1, ClinicBranchId = 1, Amount = 20, Date = date });
        var bundle = factory.Add(new PatientBundle { ClinicId = 1, ClinicBranchId = 1, Date = date });
        factory.Db(db =>
        {
            db.AddRange(new ReturnedPatientMoneyPackage { ClinicId = 1, PatientMoneyPackageId = package.PatientMoneyPackageId, Amount = 3, Date = date },
                new PatientBundlePayment { ClinicId = 1, PatientBundleId = bundle.PatientBundleId, Amount = 13, Date = date },
                new ReturnedPatientBundle { ClinicId = 1, PatientBundleId = bundle.PatientBundleId, Amount = 4, Date = date },
                new PatientBundleConsuming { OperationRecordId = record.OperationRecordId, Amount = 6 });
            return db.SaveChanges();
        });
        var filter = new { dateFrom = date, dateTo = date };
        // The six names are joined with "Summery" to form each route, and the results come back in
        // the same order as the names.
        var totals = await Task.WhenAll(("PatientMoneyTransaction PatientMoneyPackage ReturnedPatientMoneyPackage PatientBundlePayment ReturnedPatientBundle PatientBundleConsuming")
            .Split(' ').Select(async source => (await client.Post($"/OperationRecordSummery/{source}Summery", filter)).Str("total")));
        Assert.Equal("11 20 3 13 4 6", string.Join(" ", totals));
        // The simple summary is expected to report the record's full price of 100.
        Assert.Equal("100", (await client.Post("/OperationRecordSummery/SimpleSummery", filter)).Str("price"));
    }

    [Fact]
    public async Task Consumables()
    {
        // Ten units in stock, priced at 5.
        var drugUnit = factory.Add(new StockBalance { ClinicId = 1, ClinicStockId = 1,
            DrugUnit = new() { Price = 5, Drug = new() { ClinicId = 1 }, Unit = new() }, Quantity = 10 }).DrugUnit;
        var (recordId, salesBillId, consumableRoute) = (factory.Add(Record(0, new(), 1)).OperationRecordId,
            factory.Add(new SalesBill { ClinicId = 1, ClinicBranchId = 1, ClinicStockId = 1 }).SalesBillId, "/OperationRecordConsumable/");
        var consumable = new { operationRecordId = recordId, salesBillId, clinicStockId = 1, drugUnit.DrugUnitId, quantity = 4 };
        await client.Post(consumableRoute + "insert", consumable);
        var salesBillConsumableId = (await client.Post(consumableRoute + "InsertSalesBill/InsertSalesBill", consumable)).Int("salesBillConsumableId");
        // The unit price is raised to 8 in the database after the consumable and its sales-bill
        // line already exist, so the bulk update below has an old price to replace.
        drugUnit.Price = 8;
        factory.Db(db => db.Update(drugUnit).Context.SaveChanges());
        // One record is reported updated, and the consumable then shows the new price of 8.
        Assert.Equal("1 8", $"{(await client.Post(consumableRoute + "BulkUpdatePrices/bulk-update", new[] { recordId })).Str("updated")} " +
            $"{(await client.Post(consumableRoute + "Search", new { operationRecordId = recordId })).Row().Str("price")}");
        await client.Put(consumableRoute + "EditSalesBill/EditSalesBill",
            new { salesBillConsumableId, salesBillId, clinicStockId = 1, drugUnit.DrugUnitId, quantity = 3 });
        Assert.Equal(200, await client.GetAsync($"{consumableRoute}UpdateSalesBillPrices/UpdateSalesBillPrices/{salesBillId}").Code());
        Assert.Equal("1", (await client.Post(consumableRoute + "BulkUpdateSalesBillPrices/bulk-update-sales-bill", new[] { salesBillId })).Str("updated"));
        // The expected 3 matches 10 − 4 for the consumable and − 3 for the sales-bill line after
        // its quantity was edited from 4 to 3.
        Assert.Equal(3, factory.Db(db => db.Set<StockBalance>().Single(x => x.DrugUnitId == drugUnit.DrugUnitId).Quantity));
        await client.DeleteAsync($"{consumableRoute}DeleteSalesBill/DeleteSalesBill/{salesBillConsumableId}");
        // Deleting the sales-bill line gives its 3 units back, for 6.
        Assert.Equal(6, factory.Db(db => db.Set<StockBalance>().Single(x => x.DrugUnitId == drugUnit.DrugUnitId).Quantity));
    }
}
