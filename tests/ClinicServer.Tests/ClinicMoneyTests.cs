using System.Net.Http.Json;
using System.Text.Json;
using HealthyPlusCore.Enums;
using HealthyPlusModel.ClinicSection;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class ClinicMoneyTests(ApiFactory factory)
{
    private async Task<(HttpClient, ClinicLocker)> Money(string date, params (MoneyTransactionTypeEnum, decimal)[] moves)
    {
        var client = await factory.SignIn();
        var l = factory.Db(db => db.Set<ClinicLocker>().OrderBy(x => x.ClinicLockerId).First());
        foreach (var (type, amount) in moves)
            await (await client.PostAsJsonAsync("/ClinicMoneyTransaction/insert", new { l.ClinicBranchId, l.ClinicLockerId, transactionType = type, amount, date, paymentMethod = amount > 0 ? 0 : 1 })).Json();
        var cat = await (await client.PostAsJsonAsync("/ExpenseCategory/insert", new { name = date, isOperatingCost = date.EndsWith('2') })).Json();
        await (await client.PostAsJsonAsync("/Expense/insert", new { expenseCategoryId = cat.GetProperty("expenseCategoryId").GetInt32(), l.ClinicBranchId, amount = 20, date })).Json();
        return (client, l);
    }

    private static async Task<JsonElement> Post(HttpClient c, string url, object body) => await (await c.PostAsJsonAsync(url, body)).Json();

    [Fact]
    public async Task SearchSummariesStatisticsAndNumbers_ShareOneFilter()
    {
        var (c, _) = await Money("2031-05-01", (MoneyTransactionTypeEnum.OperationRecordReceipt, 100), (MoneyTransactionTypeEnum.PatientRefund, -30));
        var f = new { dateFrom = "2031-05-01", dateTo = "2031-05-01", page = 1, recordPerPage = 9 };
        Assert.Equal(3, (await Post(c, "/ClinicMoneyTransaction/Search", f)).GetProperty("total").GetInt32());
        Assert.Equal(3, (await Post(c, "/ClinicMoneyTransaction/SummeryByType", f)).GetArrayLength());
        var total = (await Post(c, "/ClinicMoneyTransaction/Statistics", f))[0];
        Assert.Equal([100m, 50m, 50m], new[] { "in", "out", "net" }.Select(k => total.GetProperty(k).GetDecimal()));
        Assert.Equal(-20m, (await Post(c, "/ClinicMoneyTransaction/ExpenseSummeryByCategory", f))[0].GetProperty("net").GetDecimal());
        var pl = await Post(c, "/ClinicMoneyTransaction/ProfitLossNumbers", f);
        Assert.Equal([70m, 0m, 20m, 50m], new[] { "revenue", "cost", "expenses", "profit" }.Select(k => pl.GetProperty(k).GetDecimal()));
    }

    [Fact]
    public async Task ProfitLossReport_DetailSettingsAndExport()
    {
        var (c, _) = await Money("2031-06-02", (MoneyTransactionTypeEnum.DoctorPayment, -10));
        var f = new { dateFrom = "2031-06-02", dateTo = "2031-06-02", period = "Year", figure = "Cost" };
        var row = (await Post(c, "/ProfitLossReport/Report", f))[0];
        Assert.Equal(["2031", "30"], [row.GetProperty("period").GetString(), row.GetProperty("cost").GetDecimal().ToString()]);
        Assert.Equal(2, (await Post(c, "/ProfitLossReport/Detail", f)).GetArrayLength());
        Assert.Contains((await (await c.GetAsync("/ProfitLossReport/GetExpenseCategorySettings")).Json()).EnumerateArray(), x => x.GetProperty("isOperatingCost").GetBoolean());
        Assert.Contains("Profit", await (await c.PostAsJsonAsync("/ProfitLossReport/ExportExcel", f)).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task TransferAndSettlement_KeepMovementsAndBranchBalances()
    {
        var (c, l) = await Money("2031-07-01");
        var l2 = factory.Db(db =>
        {
            var b = new ClinicBranch { ClinicId = l.ClinicId, Name = "B2" };
            db.Add(b);
            db.SaveChanges();
            var x = new ClinicLocker { ClinicId = l.ClinicId, ClinicBranchId = b.ClinicBranchId, Name = "L2" };
            db.Add(x);
            db.SaveChanges();
            return x;
        });
        var moves = () => factory.Db(db => db.Set<ClinicMoneyTransaction>().Where(t => t.TransactionType == MoneyTransactionTypeEnum.ClinicMoneyTransfer && t.Date.Year == 2031).Sum(t => t.ClinicLockerId * t.Amount));
        var t = await Post(c, "/ClinicMoneyTransfer/Insert", new { fromClinicLockerId = l.ClinicLockerId, toClinicLockerId = l2.ClinicLockerId, amount = 5, date = "2031-07-01" });
        Assert.Equal((l2.ClinicLockerId - l.ClinicLockerId) * 5, moves());
        await (await c.PutAsJsonAsync("/ClinicMoneyTransfer/Edit", new { clinicMoneyTransferId = t.GetProperty("clinicMoneyTransferId").GetInt32(), fromClinicLockerId = l2.ClinicLockerId, toClinicLockerId = l.ClinicLockerId, amount = 7, date = "2031-07-01" })).Json();
        Assert.Equal((l.ClinicLockerId - l2.ClinicLockerId) * 7, moves());
        await (await c.DeleteAsync($"/ClinicMoneyTransfer/Delete/{t.GetProperty("clinicMoneyTransferId").GetInt32()}")).Json();
        Assert.Equal(0, moves());

        await Post(c, "/ClinicMoneyTransaction/insert", new { clinicBranchId = l2.ClinicBranchId, l.ClinicLockerId, amount = 40, date = "2031-07-01" });
        await Post(c, "/BranchMoneyTransaction/SettleTransaction", new { fromClinicLockerId = l.ClinicLockerId, toClinicLockerId = l2.ClinicLockerId, amount = 15, date = "2031-07-01" });
        (await c.GetAsync("/BranchMoneyTransaction/FixBranchOperationBalances")).EnsureSuccessStatusCode();
        var other = (await (await c.GetAsync($"/BranchMoneyTransaction/GetStatics?currentBranchId={l2.ClinicBranchId}")).Json()).EnumerateArray().Single(b => b.GetProperty("clinicBranchId").GetInt32() == l.ClinicBranchId);
        Assert.Equal(25m, other.GetProperty("owedToCurrent").GetDecimal());
        Assert.Equal(2, (await Post(c, "/BranchMoneyTransaction/Search", new { clinicBranchId = l2.ClinicBranchId, page = 1, recordPerPage = 9 })).GetProperty("total").GetInt32());
        Assert.Equal(2, (await (await c.GetAsync($"/BranchMoneyTransaction/GetFilterLookups?currentBranchId={l.ClinicBranchId}&otherBranchId={l2.ClinicBranchId}")).Json()).GetArrayLength());
    }
}
