using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using HealthyPlusCore.Enums;
using HealthyPlusModel.ClinicSection;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class StaffTests(ApiFactory factory)
{
    private int NewBranch() => factory.Db(db =>
    {
        var branch = new ClinicBranch { ClinicId = 1, Name = "staff branch" };
        db.Add(branch);
        db.SaveChanges();
        return branch.ClinicBranchId;
    });

    private static async Task<int> NewStaff(HttpClient client, int branchId, string name, decimal salary = 3000) =>
        (await (await client.PostAsJsonAsync("/Staff/insert", new { clinicBranchId = branchId, name, monthlySalary = salary, startTime = "09:00:00" })).Json())
            .GetProperty("staffId").GetInt32();

    private static decimal Dec(JsonElement e, string name) => e.GetProperty(name).GetDecimal();

    [Fact]
    public async Task Crud_Search_AndSearchByTerm_StayInTheCallersClinic()
    {
        var client = await factory.SignIn();
        var id = await NewStaff(client, 1, "Zelda Crud");
        var other = await NewStaff(client, 1, "Omar Other");
        (await client.PutAsJsonAsync("/Staff/edit", new { staffId = id, clinicBranchId = 1, name = "Zelda Crudson", job = "Cleaner", monthlySalary = 2500 })).EnsureSuccessStatusCode();
        Assert.Equal("Cleaner", (await (await client.GetAsync($"/Staff/getbyid/{id}")).Json()).GetProperty("job").GetString());
        var found = await (await client.PostAsJsonAsync("/Staff/Search", new { name = "crudson", page = 1, recordPerPage = 5 })).Json();
        Assert.Equal(1, found.GetProperty("total").GetInt32());
        var byTerm = (await (await client.GetAsync($"/Staff/SearchByTerm?term=zelda&includeIds={other}")).Json()).EnumerateArray().Select(s => s.GetProperty("staffId").GetInt32());
        Assert.Equal(new[] { other, id }, byTerm);

        factory.CreateUser("staff-other", "other-pass", true);
        var stranger = await factory.SignIn("staff-other", "other-pass");
        Assert.Empty((await (await stranger.GetAsync($"/Staff/SearchByTerm?term=zelda&includeIds={id}")).Json()).EnumerateArray());
        Assert.Equal(HttpStatusCode.BadRequest, (await stranger.PostAsJsonAsync("/Staff/insert", new { clinicBranchId = 1, name = "x" })).StatusCode);
        (await client.DeleteAsync($"/Staff/delete/{id}")).EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task Ledger_RunsTheBalanceInDateOrder_AndPaysThroughTheLocker()
    {
        var client = await factory.SignIn();
        var id = await NewStaff(client, 1, "Ledger Lee");
        foreach (var (type, amount, date) in new[] { (1, 200m, "2024-03-10"), (5, 150m, "2024-03-20"), (2, 50m, "2024-03-05"), (1, 40m, "2024-02-01") })
            (await client.PostAsJsonAsync("/Staff/AddLedgerEntry", new { staffId = id, entryType = type, amount, date })).EnsureSuccessStatusCode();

        var ledger = await (await client.GetAsync($"/Staff/GetLedger?staffId={id}&year=2024&month=3")).Json();
        Assert.Equal(40m, Dec(ledger, "openingBalance"));
        Assert.Equal(new[] { -10m, 190m, 40m }, ledger.GetProperty("entries").EnumerateArray().Select(e => Dec(e, "balance")));
        var paymentId = ledger.GetProperty("entries")[2].GetProperty("staffLedgerEntryId").GetInt32();
        Assert.Equal(-150m, factory.Db(db => db.Set<ClinicMoneyTransaction>().Single(t => t.TransactionType == MoneyTransactionTypeEnum.StaffPayment && t.SourceId == paymentId).Amount));
    }

    [Fact]
    public async Task ImportAttendance_StoresGoodRows_AndSummaryCountsThem()
    {
        var client = await factory.SignIn();
        var id = await NewStaff(client, 1, "Attend Ann");
        var rows = new object[]
        {
            new { staffId = id, date = "2024-05-01", checkIn = "08:55:00", checkOut = "17:00:00" },
            new { staffId = id, date = "2024-05-02", checkIn = "09:20:00", checkOut = "17:00:00" },
            new { staffId = id, date = "2024-05-03" },
            new { staffId = id, date = "2024-05-01", checkIn = "09:00:00" },
            new { staffId = id, date = "2024-05-04", checkIn = "12:00:00", checkOut = "08:00:00" },
            new { staffId = id, date = "2024-05-05", checkOut = "17:00:00" },
            new { staffId = 999999, date = "2024-05-01", checkIn = "09:00:00" }
        };
        var result = await (await client.PostAsJsonAsync("/Staff/ImportAttendance", new { rows })).Json();
        Assert.Equal(3, result.GetProperty("imported").GetInt32());
        Assert.Equal(new[] { 4, 5, 6, 7 }, result.GetProperty("skipped").EnumerateArray().Select(s => s.GetProperty("row").GetInt32()));

        (await client.PostAsJsonAsync("/Staff/AddLedgerEntry", new { staffId = id, entryType = 2, amount = 100, date = "2024-05-15" })).EnsureSuccessStatusCode();
        var summary = await (await client.GetAsync($"/Staff/GetMonthSummary?staffId={id}&year=2024&month=5")).Json();
        Assert.Equal((2, 1, 1), (summary.GetProperty("daysWorked").GetInt32(), summary.GetProperty("daysAbsent").GetInt32(), summary.GetProperty("daysLate").GetInt32()));
        Assert.Equal((3000m, 100m, 2900m), (Dec(summary, "earnings"), Dec(summary, "deductions"), Dec(summary, "net")));
    }

    [Fact]
    public async Task PayPeriod_ClosePostsSalaryAndInstallments_OncePerBranch()
    {
        var client = await factory.SignIn();
        var branch = NewBranch();
        var id = await NewStaff(client, branch, "Period Pat", 2000);
        var plan = await (await client.PostAsJsonAsync("/Staff/CreateInstallmentPlan", new { staffId = id, amount = 100, installmentCount = 3, date = "2024-06-10" })).Json();
        Assert.Equal((33.34m, 100m), (Dec(plan, "installmentAmount"), Dec(plan, "remaining")));

        var junePeriod = (await (await client.PostAsJsonAsync("/Staff/OpenPayPeriod", new { clinicBranchId = branch, year = 2024, month = 6 })).Json()).GetProperty("staffPayPeriodId").GetInt32();
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/Staff/OpenPayPeriod", new { clinicBranchId = branch, year = 2024, month = 7 })).StatusCode);
        Assert.True((await (await client.PostAsJsonAsync("/Staff/ClosePayPeriod", new { staffPayPeriodId = junePeriod })).Json()).GetProperty("isClosed").GetBoolean());
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/Staff/ClosePayPeriod", new { staffPayPeriodId = junePeriod })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/Staff/OpenPayPeriod", new { clinicBranchId = branch, year = 2024, month = 6 })).StatusCode);

        var july = (await (await client.PostAsJsonAsync("/Staff/OpenPayPeriod", new { clinicBranchId = branch, year = 2024, month = 7 })).Json()).GetProperty("staffPayPeriodId").GetInt32();
        (await client.PostAsJsonAsync("/Staff/ClosePayPeriod", new { staffPayPeriodId = july })).EnsureSuccessStatusCode();
        var summary = (await (await client.GetAsync($"/Staff/GetPayPeriodSummaries/{july}")).Json()).EnumerateArray().Single();
        Assert.Equal(("Period Pat", 33.34m, 1966.66m), (summary.GetProperty("staffName").GetString(), Dec(summary, "installments"), Dec(summary, "net")));
        Assert.Contains((await (await client.GetAsync($"/Staff/GetPayPeriods?year=2024&clinicBranchId={branch}")).Json()).EnumerateArray(), p => p.GetProperty("staffPayPeriodId").GetInt32() == july);

        var ledger = await (await client.GetAsync($"/Staff/GetLedger?staffId={id}")).Json();
        Assert.Equal(new[] { 3, 0, 0, 4 }, ledger.GetProperty("entries").EnumerateArray().Select(e => e.GetProperty("entryType").GetInt32()));
        Assert.Equal(4066.66m, Dec(ledger, "balance"));
        var plans = (await (await client.GetAsync($"/Staff/GetInstallmentPlans?staffId={id}")).Json()).EnumerateArray().Single();
        Assert.Equal((33.34m, 66.66m), (Dec(plans, "paid"), Dec(plans, "remaining")));
    }
}
