using System.Net.Http.Json;
using HealthyPlusModel.DrugSection;
using HealthyPlusModel.ExpenseSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.StockTransactionSection;
using HealthyPlusModel.StockTransactionSection.Sales;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class OperationRecordSummeryTests(ApiFactory f)
{
    private static OperationRecord Rec(decimal paid) => new() { ClinicId = 1, ClinicBranchId = 1, Date = new(2031, 5, 2), Price = 100, Discount = 10, Paid = paid, DoctorRatio = 9,
        Patient = new() { ClinicId = 1 }, Operation = new() { ClinicId = 1, Name = "Stat" } };

    [Fact]
    public async Task StatisticsAndSummaries()
    {
        var c = await f.SignIn();
        f.Db(db => { db.AddRange(Rec(0), Rec(30), new Expense { ClinicId = 1, ClinicBranchId = 1, Amount = 7, Date = new(2031, 5, 2), ExpenseCategory = new() }); return db.SaveChanges(); });
        var m = new { dateFrom = "2031-05-02", dateTo = "2031-05-02" };
        var s = await (await c.PostAsJsonAsync("/OperationRecordStatistics/Search", m)).Json();
        Assert.Equal("2 200 20 30 150 18", string.Join(" ", "count price discount paid remaining doctorShare".Split(' ').Select(p => s[0].GetProperty(p))));
        Assert.Contains("Stat", await (await c.PostAsJsonAsync("/OperationRecordStatistics/OperationRecordStatisticsReport", m)).Content.ReadAsStringAsync());
        var t = await (await c.PostAsJsonAsync("/OperationRecordSummery/SimpleSummery", m)).Json();
        Assert.Equal("90 7", $"{t.GetProperty("OperationRecordsWithNoPayment")} {t.GetProperty("Expenses")}");
        foreach (var a in "PatientMoneyTransaction PatientMoneyPackage ReturnedPatientMoneyPackage ReturnedPatientBundle PatientBundlePayment PatientBundleConsuming Expenses".Split(' '))
            await (await c.PostAsJsonAsync($"/OperationRecordSummery/{a}Summery", m)).Json();
    }

    [Fact]
    public async Task Consumables()
    {
        var c = await f.SignIn();
        var (r, b, u) = f.Db(db =>
        {
            var (r, b, u) = (Rec(0), new SalesBill { ClinicId = 1, ClinicBranchId = 1, ClinicStockId = 1 }, new DrugUnit { Price = 5, Drug = new() { ClinicId = 1 }, Unit = new() });
            db.AddRange(r, b, new StockBalance { ClinicId = 1, ClinicStockId = 1, DrugUnit = u, Quantity = 10 });
            db.SaveChanges();
            return (r.OperationRecordId, b.SalesBillId, u.DrugUnitId);
        });
        const string C = "/OperationRecordConsumable/";
        object M(decimal quantity) => new { operationRecordId = r, salesBillId = b, clinicStockId = 1, drugUnitId = u, quantity };
        decimal Bal() => f.Db(db => db.Set<StockBalance>().Single(x => x.DrugUnitId == u).Quantity);
        var id = (await (await c.PostAsJsonAsync(C + "insert", M(4))).Json()).GetProperty("operationRecordConsumableId").GetInt32();
        Assert.Equal(400, (int)(await c.PostAsJsonAsync(C + "InsertSalesBill/InsertSalesBill", M(7))).StatusCode);
        var sb = (await (await c.PostAsJsonAsync(C + "InsertSalesBill/InsertSalesBill", M(2))).Json()).GetProperty("salesBillConsumableId").GetInt32();
        Assert.Equal(4, Bal());
        f.Db(db => db.Set<DrugUnit>().Where(x => x.DrugUnitId == u).ExecuteUpdate(x => x.SetProperty(d => d.Price, 8)));
        (await c.GetAsync($"{C}UpdatePrices/{r}")).EnsureSuccessStatusCode();
        var bulk = await (await c.PostAsJsonAsync(C + "BulkUpdateSalesBillPrices/bulk-update-sales-bill", new[] { b, -1 })).Json();
        Assert.Equal("1 8", $"{bulk.GetProperty("updated")} {(await (await c.PostAsJsonAsync(C + "Search", new { operationRecordId = r })).Json()).GetProperty("data")[0].GetProperty("price")}");
        (await c.DeleteAsync($"{C}DeleteSalesBill/DeleteSalesBill/{sb}")).EnsureSuccessStatusCode();
        (await c.DeleteAsync($"{C}delete/{id}")).EnsureSuccessStatusCode();
        Assert.Equal(10, Bal());
    }
}
