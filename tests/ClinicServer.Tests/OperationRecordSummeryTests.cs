using HealthyPlusModel.ExpenseSection;
using HealthyPlusModel.PatientSection.PatientBundleSection;
using HealthyPlusModel.PatientSection.PatientPackageSection;
using HealthyPlusModel.StockTransactionSection;
using HealthyPlusModel.StockTransactionSection.Sales;

namespace ClinicServer.Tests;

[Collection("api")]
public class OperationRecordSummeryTests(ApiFactory fixture) : ApiTest(fixture)
{
    private static OperationRecord Rec(int paid, Operation o, int day = 2) =>
        new() { ClinicId = 1, Date = new(2031, 5, day), Price = 100, Discount = 10, Paid = paid, Patient = new(), Operation = o };

    [Fact]
    public async Task Summaries()
    {
        var o = new Operation();
        factory.Add(new Expense { ClinicId = 1, ClinicBranchId = 1, Amount = 7, Date = new(2031, 5, 2), ExpenseCategory = new() });
        factory.Db(db => db.Add(Rec(0, o)).Context.Add(Rec(30, o)).Context.SaveChanges());
        var (m, T, S) = (new { dateFrom = "2031-05-02" }, "/OperationRecordStatistics/", "/OperationRecordSummery/");
        Assert.Equal("2 150", (await client.Post(T + "Search", m))[0].Str("count", "remaining"));
        Assert.Contains("150", await client.PostAsJsonAsync(T + "OperationRecordStatisticsReport", m).Text());
        Assert.Equal("90 7", string.Join(" ", await Task.WhenAll("OperationRecordsWithNoPayment ExpensesSummery".Split(' ')
            .Select(async a => (await client.Post(S + a, m)).Str("total")))));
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
        var totals = await Task.WhenAll(("PatientMoneyTransaction PatientMoneyPackage ReturnedPatientMoneyPackage PatientBundlePayment ReturnedPatientBundle PatientBundleConsuming")
            .Split(' ').Select(async source => (await client.Post($"/OperationRecordSummery/{source}Summery", filter)).Str("total")));
        Assert.Equal("11 20 3 13 4 6", string.Join(" ", totals));
        Assert.Equal("100", (await client.Post("/OperationRecordSummery/SimpleSummery", filter)).Str("price"));
    }

    [Fact]
    public async Task Consumables()
    {
        var u = factory.Add(new StockBalance { ClinicId = 1, ClinicStockId = 1, DrugUnit = new() { Price = 5, Drug = new() { ClinicId = 1 }, Unit = new() }, Quantity = 10 }).DrugUnit;
        var (r, b, C) = (factory.Add(Rec(0, new(), 1)).OperationRecordId, factory.Add(new SalesBill { ClinicId = 1, ClinicBranchId = 1, ClinicStockId = 1 }).SalesBillId, "/OperationRecordConsumable/");
        var m = new { operationRecordId = r, salesBillId = b, clinicStockId = 1, u.DrugUnitId, quantity = 4 };
        await client.Post(C + "insert", m);
        var sb = (await client.Post(C + "InsertSalesBill/InsertSalesBill", m)).Int("salesBillConsumableId");
        u.Price = 8;
        factory.Db(db => db.Update(u).Context.SaveChanges());
        Assert.Equal("1 8", $"{(await client.Post(C + "BulkUpdatePrices/bulk-update", new[] { r })).Str("updated")} {(await client.Post(C + "Search", new { operationRecordId = r })).Row().Str("price")}");
        await client.Put(C + "EditSalesBill/EditSalesBill", new { salesBillConsumableId = sb, salesBillId = b, clinicStockId = 1, u.DrugUnitId, quantity = 3 });
        Assert.Equal(200, await client.GetAsync($"{C}UpdateSalesBillPrices/UpdateSalesBillPrices/{b}").Code());
        Assert.Equal("1", (await client.Post(C + "BulkUpdateSalesBillPrices/bulk-update-sales-bill", new[] { b })).Str("updated"));
        Assert.Equal(3, factory.Db(db => db.Set<StockBalance>().Single(x => x.DrugUnitId == u.DrugUnitId).Quantity));
        await client.DeleteAsync($"{C}DeleteSalesBill/DeleteSalesBill/{sb}");
        Assert.Equal(6, factory.Db(db => db.Set<StockBalance>().Single(x => x.DrugUnitId == u.DrugUnitId).Quantity));
    }
}
