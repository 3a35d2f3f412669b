/*
 * Checks clinic money reports and transfers between lockers and branches. Setup plants, on a date
 * chosen by each test, a type-6 transaction of 100 in the first locker, a type-4 one of -30, and
 * an expense of 20 in a new operating-cost category. Post returns the named decimal fields of the
 * answer, or of its first element when the answer is an array. MoneyFigures reads the reports for
 * that one day; TransfersAndBalances adds a second branch and locker to move and settle money
 * between them.
 */
using System.Net.Http.Json;
using System.Text.Json;
using HealthyPlusModel.ClinicSection;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class ClinicMoneyTests(ApiFactory factory)
{
    private const string MoneyRoute = "/ClinicMoneyTransaction/";
    private HttpClient client;
    private ClinicLocker locker;

    private async Task<decimal[]> Post(string url, object body, params string[] keys)
    {
        var answer = await (await client.PostAsJsonAsync(url, body)).Json();
        // For an array answer, only the first element is read.
        return keys.Select(key => (answer.ValueKind == JsonValueKind.Array ? answer[0] : answer).GetProperty(key).GetDecimal()).ToArray();
    }

    private async Task<object> Setup(string date)
    {
        client = await factory.SignIn();
        // The first locker in the database supplies the branch and locker ids for every
        // transaction Setup posts.
        locker = factory.Db(db => db.Set<ClinicLocker>().First());
        // Types go over as numbers; the reports below count the 100 as revenue and the -30 as
        // cost.
        foreach (var (type, amount) in new[] { (6, 100), (4, -30) })
            await Post(MoneyRoute + "insert", new { locker.ClinicBranchId, locker.ClinicLockerId, transactionType = type, amount, date });
        // The category is named after the date, so MoneyFigures can find it among the expense
        // category settings.
        var category = (await Post("/ExpenseCategory/insert", new { name = date, isOperatingCost = true }, "expenseCategoryId"))[0];
        await Post("/Expense/insert", new { expenseCategoryId = category, locker.ClinicBranchId, amount = 20, date });
        return new { dateFrom = date, dateTo = date };
    }

    [Fact]
    public async Task MoneyFigures()
    {
        var filter = await Setup("2031-05-01");
        // With the category set as an operating cost, the 20 joins the 30 in cost, which is 50,
        // and expenses reads 0; profit is 100 - 50 = 50.
        Assert.Equal([100, 50, 0, 50], await Post(MoneyRoute + "ProfitLossNumbers", filter, "revenue", "cost", "expenses", "profit"));
        Assert.Equal([50], await Post("/ProfitLossReport/Report", filter, "cost"));
        Assert.Equal([-20], await Post(MoneyRoute + "ExpenseSummeryByCategory", filter, "net"));
        (await client.PostAsJsonAsync("/ProfitLossReport/ExportExcel", filter)).EnsureSuccessStatusCode();
        // Three rows: the two inserts and the transaction the expense adds.
        Assert.Equal(3, (await client.Post(MoneyRoute + "Search", filter)).Int("total"));
        foreach (var by in new[] { "Locker", "Day", "Month", "Year" })
            Assert.Equal([100, 50, 50], await Post(MoneyRoute + "SummeryBy" + by, filter, "in", "out", "net"));
        Assert.Equal(3, (await client.Post(MoneyRoute + "SummeryByType", filter)).GetArrayLength());
        // Cost detail lists the 30 and the 20 as two entries.
        Assert.Equal(2, (await client.Post("/ProfitLossReport/Detail", new { dateFrom = "2031-05-01", dateTo = "2031-05-01", figure = "Cost" })).GetArrayLength());
        Assert.Contains((await client.Get("/ProfitLossReport/GetExpenseCategorySettings")).EnumerateArray(), e => e.Str("name", "isOperatingCost") == "2031-05-01 True");
    }

    [Fact]
    public async Task TransfersAndBalances()
    {
        await Setup("2033-01-01");
        var branch = new ClinicBranch { ClinicId = locker.ClinicId };
        ClinicLocker otherLocker = null;
        // The branch is saved first so its generated id exists when the locker is added; the +
        // only chains both saves in one Db call.
        factory.Db(db => db.Add(branch).Context.SaveChanges()
            + db.Add(otherLocker = new() { ClinicId = locker.ClinicId, ClinicBranchId = branch.ClinicBranchId }).Context.SaveChanges());
        var transfer = new { clinicMoneyTransferId = 0, fromClinicLockerId = locker.ClinicLockerId, toClinicLockerId = otherLocker.ClinicLockerId, amount = 5 };
        // The template is rebuilt with the returned id and an amount of 7, and then sent to Edit.
        transfer = transfer with { clinicMoneyTransferId = (int)(await Post("/ClinicMoneyTransfer/Insert", transfer, "clinicMoneyTransferId"))[0], amount = 7 };
        await (await client.PutAsJsonAsync("/ClinicMoneyTransfer/Edit", transfer)).Json();
        // A user who may only add transfers is refused Edit with 403.
        Assert.Equal(403, await (await factory.SignInWith((PartTypeEnum.ClinicMoneyTransfer, PermissionTypeEnum.Add))).PutAsJsonAsync("/ClinicMoneyTransfer/Edit", transfer).Code());
        // The receiving branch's net equals the edited amount, 7.
        Assert.Equal([7], await Post(MoneyRoute + "Statistics", new { otherLocker.ClinicBranchId }, "net"));
        await (await client.DeleteAsync($"/ClinicMoneyTransfer/Delete/{transfer.clinicMoneyTransferId}")).Json();

        // Posted with the new branch's id and the first locker's id.
        await Post(MoneyRoute + "insert", new { branch.ClinicBranchId, locker.ClinicLockerId, amount = 40 });
        await Post("/BranchMoneyTransaction/SettleTransaction", transfer with { amount = 15 });
        var statics = await client.GetAsync($"/BranchMoneyTransaction/GetStatics?currentBranchId={branch.ClinicBranchId}");
        // 40 minus the settled 15 leaves 25 owed to the new branch.
        Assert.Equal(25, (await statics.Json())[0].GetProperty("owedToCurrent").GetDecimal());
        Assert.Equal(2, (await client.Post("/BranchMoneyTransaction/Search", new { branch.ClinicBranchId })).Int("total"));
        Assert.Equal(2, (await client.Get($"/BranchMoneyTransaction/GetFilterLookups?currentBranchId={branch.ClinicBranchId}&otherBranchId={locker.ClinicBranchId}"))
            .GetArrayLength());
        Assert.True((await client.Get("/BranchMoneyTransaction/FixBranchOperationBalances")).GetBoolean());
    }
}
