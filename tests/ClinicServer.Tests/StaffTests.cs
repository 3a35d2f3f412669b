/*
 * Tests staff records, the staff ledger, attendance import and pay periods through the staff
 * endpoints. Staff creates a member with a 09:00 start and a monthly salary, and Entry posts a
 * ledger entry of a numeric type. Send and Entry return only the status code, so several calls can
 * be checked at once as one joined string. Ledger balances, summaries and pay-period figures are
 * also asserted as space-joined strings built from the responses.
 */
namespace ClinicServer.Tests;

[Collection("api")]
public class StaffTests(ApiFactory fixture) : ApiTest(fixture)
{
    /// <summary>
    /// Defaults to branch 1 and a 3000 salary, and the month summary's expected earnings of 3000
    /// rest on that default.
    /// </summary>
    async Task<int> Staff(string name, int clinicBranchId = 1, int monthlySalary = 3000) =>
        (await client.Post("/Staff/insert", new { clinicBranchId, name, monthlySalary, startTime = "09:00:00" })).Int("staffId");
    Task<int> Entry(int staffId, int entryType, decimal amount, string date) => client.PostAsJsonAsync("/Staff/AddLedgerEntry", new { staffId, entryType, amount, date }).Code();
    Task<int> Send(string action, object body) => client.PostAsJsonAsync("/Staff/" + action, body).Code();

    [Fact]
    public async Task Crud_Search_AndSearchByTerm_StayInTheCallersClinic()
    {
        var id = await Staff("Zelda Crud");
        var other = await Staff("Omar Other");
        // The edit sets a job and a new name, and the search then finds the row by part of the new
        // name.
        await client.Put("/Staff/edit", new { staffId = id, clinicBranchId = 1, name = "Zelda Crudson", job = "Cleaner" });
        Assert.Equal("Cleaner", (await client.Post("/Staff/Search", new { name = "crudson" })).Row().Str("job"));
        // other does not match the term and comes back only through includeIds.
        Assert.Equal([other, id], (await client.Get($"/Staff/SearchByTerm?term=zelda&includeIds={other}")).Ints("staffId"));
        factory.CreateUser("staff-other", "other-pass", true);
        var stranger = await factory.SignIn("staff-other", "other-pass");
        // A user of another clinic sees nothing even when asking for id directly, and may not add
        // staff to branch 1.
        Assert.Empty((await stranger.Get($"/Staff/SearchByTerm?term=zelda&includeIds={id}")).Ints("staffId"));
        Assert.Equal(400, await stranger.PostAsJsonAsync("/Staff/insert", new { clinicBranchId = 1, name = "x" }).Code());
        Assert.Equal(200, await client.DeleteAsync($"/Staff/delete/{id}").Code());
    }

    [Fact]
    public async Task Ledger_RunsTheBalanceInDateOrder_AndPaysThroughTheLocker()
    {
        var id = await Staff("Ledger Lee");
        // Entries are posted out of date order, and each call must answer 200.
        Assert.Equal("200 200 200 200", $"{await Entry(id, 1, 200, "2024-03-10")} {await Entry(id, 5, 150, "2024-03-20")} {await Entry(id, 2, 50, "2024-03-05")} {await Entry(id, 1, 40, "2024-02-01")}");
        var ledger = await client.Get($"/Staff/GetLedger?staffId={id}&year=2024&month=3");
        var entries = ledger.GetProperty("entries").EnumerateArray();
        // The opening 40 is the February entry. March in date order: on the 5th, type 2 takes 50
        // to reach −10; on the 10th, type 1 adds 200 to reach 190; on the 20th, type 5 takes 150
        // to reach 40.
        Assert.Equal("40 -10 190 40", string.Join(" ", [ledger.Str("openingBalance"), .. entries.Select(e => e.Str("balance"))]));
        // The type 5 entry is also paid out as a cash row of −150.
        Assert.Equal(-150, factory.Cash(HealthyPlusCore.Enums.MoneyTransactionTypeEnum.StaffPayment, entries.Last().Int("staffLedgerEntryId")));
    }

    [Fact]
    public async Task ImportAttendance_StoresGoodRows_AndSummaryCountsThem()
    {
        var id = await Staff("Attend Ann");
        object Row(string date, string checkIn, string checkOut, int staffId = 0) => new { staffId = staffId > 0 ? staffId : id, date = "2024-05-0" + date, checkIn, checkOut };
        // The rows expected to be skipped are 4 to 7. They are: a second row for day 1, a
        // check-out before check-in, a check-out without check-in, and a staff id that does not
        // exist. Row 3, with no times, is imported.
        var rows = new[] { Row("1", "08:55:00", "17:00:00"), Row("2", "09:20:00", "17:00:00"), Row("3", null, null), Row("1", "09:00:00", null),
            Row("4", "12:00:00", "08:00:00"), Row("5", null, "17:00:00"), Row("1", "09:00:00", null, 999999) };
        var result = await client.Post("/Staff/ImportAttendance", new { rows });
        // Skipped rows are reported by their 1-based position in the list.
        Assert.Equal("3 4 5 6 7", $"{result.Str("imported")} {string.Join(" ", result.GetProperty("skipped").Ints("row"))}");
        await Entry(id, 2, 100, "2024-05-15");
        var summary = await client.Get($"/Staff/GetMonthSummary?staffId={id}&year=2024&month=5");
        // Days 1 and 2 were worked, day 3 was absent, and day 2 was late with a 09:20 check-in
        // against the 09:00 start; net 2900 = 3000 − the 100 type 2 entry.
        Assert.Equal("2 1 1 3000 100 2900", summary.Str("daysWorked", "daysAbsent", "daysLate", "earnings", "deductions", "net"));
    }

    [Fact]
    public async Task PayPeriod_ClosePostsSalaryAndInstallments_OncePerBranch()
    {
        // A new branch keeps these pay periods apart from those of other tests.
        var branch = factory.Add(new ClinicBranch { ClinicId = 1, Name = "staff branch" }).ClinicBranchId;
        var id = await Staff("Period Pat", branch, 2000);
        // 100 over 3 installments gives 33.34 each, and nothing is paid yet.
        Assert.Equal("33.34 100", (await client.Post("/Staff/CreateInstallmentPlan", new { staffId = id, amount = 100, installmentCount = 3, date = "2024-06-10" })).Str("installmentAmount", "remaining"));
        object Month(int month) => new { clinicBranchId = branch, year = 2024, month };
        async Task<int> Open(int month) => (await client.Post("/Staff/OpenPayPeriod", Month(month))).Int("staffPayPeriodId");
        Task<int> Close(int staffPayPeriodId) => Send("ClosePayPeriod", new { staffPayPeriodId });
        var june = await Open(6);
        // July cannot open while June is open, June closes only once, and June cannot be opened
        // again.
        Assert.Equal("400 200 400 400", $"{await Send("OpenPayPeriod", Month(7))} {await Close(june)} {await Close(june)} {await Send("OpenPayPeriod", Month(6))}");
        var july = await Open(7);
        await Close(july);
        // 1966.66 = the 2000 salary − the 33.34 installment.
        Assert.Equal("Period Pat 33.34 1966.66", (await client.Get($"/Staff/GetPayPeriodSummaries/{july}")).EnumerateArray().Single().Str("staffName", "installments", "net"));
        Assert.Contains(july, (await client.Get($"/Staff/GetPayPeriods?year=2024&clinicBranchId={branch}")).Ints("staffPayPeriodId"));
        var ledger = await client.Get($"/Staff/GetLedger?staffId={id}");
        // Entry types read 3, 0, 0, 4, and the balance is 100 + 2000 + 2000 − 33.34 = 4066.66, so
        // only one installment was taken.
        Assert.Equal("3 0 0 4 4066.66", $"{string.Join(" ", ledger.GetProperty("entries").Ints("entryType"))} {ledger.Str("balance")}");
        // The plan shows 33.34 paid and 66.66 of the 100 left.
        Assert.Equal("33.34 66.66", (await client.Get($"/Staff/GetInstallmentPlans?staffId={id}")).EnumerateArray().Single().Str("paid", "remaining"));
    }
}
