using System.Net.Http.Json;
using System.Text.Json;
using HealthyPlusModel.ClinicSection;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class ClinicMoneyTests(ApiFactory factory)
{
    private const string M = "/ClinicMoneyTransaction/";
    private HttpClient client;
    private ClinicLocker l;

    private async Task<decimal[]> Post(string url, object body, params string[] keys)
    {
        var e = await (await client.PostAsJsonAsync(url, body)).Json();
        return keys.Select(k => (e.ValueKind == JsonValueKind.Array ? e[0] : e).GetProperty(k).GetDecimal()).ToArray();
    }

    private async Task<object> Setup(string date)
    {
        client = await factory.SignIn();
        l = factory.Db(db => db.Set<ClinicLocker>().First());
        foreach (var (type, amount) in new[] { (6, 100), (4, -30) })
            await Post(M + "insert", new { l.ClinicBranchId, l.ClinicLockerId, transactionType = type, amount, date });
        var category = (await Post("/ExpenseCategory/insert", new { name = date, isOperatingCost = true }, "expenseCategoryId"))[0];
        await Post("/Expense/insert", new { expenseCategoryId = category, l.ClinicBranchId, amount = 20, date });
        return new { dateFrom = date, dateTo = date };
    }

    [Fact]
    public async Task MoneyFigures()
    {
        var f = await Setup("2031-05-01");
        Assert.Equal([100, 50, 0, 50], await Post(M + "ProfitLossNumbers", f, "revenue", "cost", "expenses", "profit"));
        Assert.Equal([50], await Post("/ProfitLossReport/Report", f, "cost"));
        Assert.Equal([-20], await Post(M + "ExpenseSummeryByCategory", f, "net"));
        (await client.PostAsJsonAsync("/ProfitLossReport/ExportExcel", f)).EnsureSuccessStatusCode();
        Assert.Equal(3, (await client.Post(M + "Search", f)).Int("total"));
        foreach (var by in new[] { "Locker", "Day", "Month", "Year" })
            Assert.Equal([100, 50, 50], await Post(M + "SummeryBy" + by, f, "in", "out", "net"));
        Assert.Equal(3, (await client.Post(M + "SummeryByType", f)).GetArrayLength());
        Assert.Equal(2, (await client.Post("/ProfitLossReport/Detail", new { dateFrom = "2031-05-01", dateTo = "2031-05-01", figure = "Cost" })).GetArrayLength());
        Assert.Contains((await client.Get("/ProfitLossReport/GetExpenseCategorySettings")).EnumerateArray(), e => e.Str("name", "isOperatingCost") == "2031-05-01 True");
    }

    [Fact]
    public async Task TransfersAndBalances()
    {
        await Setup("2033-01-01");
        var b = new ClinicBranch { ClinicId = l.ClinicId };
        ClinicLocker x = null;
        factory.Db(db => db.Add(b).Context.SaveChanges() + db.Add(x = new() { ClinicId = l.ClinicId, ClinicBranchId = b.ClinicBranchId }).Context.SaveChanges());
        var t = new { clinicMoneyTransferId = 0, fromClinicLockerId = l.ClinicLockerId, toClinicLockerId = x.ClinicLockerId, amount = 5 };
        t = t with { clinicMoneyTransferId = (int)(await Post("/ClinicMoneyTransfer/Insert", t, "clinicMoneyTransferId"))[0], amount = 7 };
        await (await client.PutAsJsonAsync("/ClinicMoneyTransfer/Edit", t)).Json();
        Assert.Equal([7], await Post(M + "Statistics", new { x.ClinicBranchId }, "net"));
        await (await client.DeleteAsync($"/ClinicMoneyTransfer/Delete/{t.clinicMoneyTransferId}")).Json();

        await Post(M + "insert", new { b.ClinicBranchId, l.ClinicLockerId, amount = 40 });
        await Post("/BranchMoneyTransaction/SettleTransaction", t with { amount = 15 });
        var s = await client.GetAsync($"/BranchMoneyTransaction/GetStatics?currentBranchId={b.ClinicBranchId}");
        Assert.Equal(25, (await s.Json())[0].GetProperty("owedToCurrent").GetDecimal());
        Assert.Equal(2, (await client.Post("/BranchMoneyTransaction/Search", new { b.ClinicBranchId })).Int("total"));
        Assert.Equal(2, (await client.Get($"/BranchMoneyTransaction/GetFilterLookups?currentBranchId={b.ClinicBranchId}&otherBranchId={l.ClinicBranchId}")).GetArrayLength());
        Assert.True((await client.Get("/BranchMoneyTransaction/FixBranchOperationBalances")).GetBoolean());
    }
}
