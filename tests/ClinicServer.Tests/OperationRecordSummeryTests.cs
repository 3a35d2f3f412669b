using HealthyPlusModel.ExpenseSection;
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
        await client.DeleteAsync($"{C}DeleteSalesBill/DeleteSalesBill/{sb}");
        Assert.Equal(6, factory.Db(db => db.Set<StockBalance>().Single(x => x.DrugUnitId == u.DrugUnitId).Quantity));
    }
}
