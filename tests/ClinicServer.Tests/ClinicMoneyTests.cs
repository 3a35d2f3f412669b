using System.Net.Http.Json;
using System.Text.Json;
using HealthyPlusModel.ClinicSection;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class ClinicMoneyTests(ApiFactory factory)
{
    private HttpClient c;
    private ClinicLocker l, x;

    private async Task<decimal[]> Post(string url, object body, params string[] keys)
    {
        var e = await (await c.PostAsJsonAsync(url, body)).Json();
        return keys.Select(k => (e.ValueKind == JsonValueKind.Array ? e[0] : e).GetProperty(k).GetDecimal()).ToArray();
    }

    private async Task<object> Setup(string date, bool isOperatingCost = false)
    {
        c = await factory.SignIn();
        l = factory.Db(db => db.Set<ClinicLocker>().First());
        var b = new ClinicBranch { ClinicId = l.ClinicId };
        factory.Db(db => db.Add(b).Context.SaveChanges());
        x = new ClinicLocker { ClinicId = l.ClinicId, ClinicBranchId = b.ClinicBranchId };
        factory.Db(db => db.Add(x).Context.SaveChanges());
        foreach (var (type, amount) in new[] { (6, 100), (4, -30) })
            await Post("/ClinicMoneyTransaction/insert", new { l.ClinicBranchId, l.ClinicLockerId, transactionType = type, amount, date, paymentMethod = type / 4 });
        var id = (await Post("/ExpenseCategory/insert", new { name = date, isOperatingCost }, "expenseCategoryId"))[0];
        await Post("/Expense/insert", new { expenseCategoryId = id, l.ClinicBranchId, amount = 20, date });
        return new { dateFrom = date, dateTo = date, period = "Year", figure = "Cost" };
    }

    [Fact]
    public async Task Summaries()
    {
        var f = await Setup("2031-05-01");
        Assert.Equal([100, 50, 50], await Post("/ClinicMoneyTransaction/Statistics", f, "in", "out", "net"));
        Assert.Equal([-20], await Post("/ClinicMoneyTransaction/ExpenseSummeryByCategory", f, "net"));
        Assert.Equal([100, 30, 20, 50], await Post("/ClinicMoneyTransaction/ProfitLossNumbers", f, "revenue", "cost", "expenses", "profit"));
    }

    [Fact]
    public async Task ProfitLoss()
    {
        var f = await Setup("2032-06-02", true);
        Assert.Equal([100, 50, 0], await Post("/ProfitLossReport/Report", f, "revenue", "cost", "expenses"));
        Assert.Equal([-30], await Post("/ProfitLossReport/Detail", f, "amount"));
        (await c.PostAsJsonAsync("/ProfitLossReport/ExportExcel", f)).EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task Transfer()
    {
        await Setup("2033-01-01");
        var t = new { clinicMoneyTransferId = 0, fromClinicLockerId = l.ClinicLockerId, toClinicLockerId = x.ClinicLockerId, amount = 5 };
        var f = new { x.ClinicLockerId, transactionType = 14 };
        t = t with { clinicMoneyTransferId = (int)(await Post("/ClinicMoneyTransfer/Insert", t, "clinicMoneyTransferId"))[0], amount = 7 };
        await (await c.PutAsJsonAsync("/ClinicMoneyTransfer/Edit", t)).Json();
        Assert.Equal([7], await Post("/ClinicMoneyTransaction/Statistics", f, "net"));
        await (await c.DeleteAsync($"/ClinicMoneyTransfer/Delete/{t.clinicMoneyTransferId}")).Json();
        Assert.Equal([0], await Post("/ClinicMoneyTransaction/Search", f, "total"));
    }

    [Fact]
    public async Task BranchBalance()
    {
        await Setup("2034-01-01");
        await Post("/ClinicMoneyTransaction/insert", new { x.ClinicBranchId, l.ClinicLockerId, amount = 40 });
        await Post("/BranchMoneyTransaction/SettleTransaction", new { fromClinicLockerId = l.ClinicLockerId, toClinicLockerId = x.ClinicLockerId, amount = 15 });
        var s = (await (await c.GetAsync($"/BranchMoneyTransaction/GetStatics?currentBranchId={x.ClinicBranchId}")).Json())[0];
        Assert.Equal(25, s.GetProperty("owedToCurrent").GetDecimal());
    }
}
