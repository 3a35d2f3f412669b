/*
 * Creates patients through the API and checks search, Excel upload, inactivity, balance summaries,
 * login credentials, notes, patient money transactions and insurer companies. Sales bills are
 * seeded directly through the factory. Money checks read the cash ledger through factory.Cash for
 * each transaction type.
 */
using HealthyPlusModel.StockTransactionSection.Sales;
using static HealthyPlusCore.Enums.MoneyTransactionTypeEnum;

namespace ClinicServer.Tests;

[Collection("api")]
public class PatientTests(ApiFactory fixture) : ApiTest(fixture)
{
    async Task<int> Patient(string fullName, int? companyId = null) => (await client.Post("/Patient/insert", new { fullName, companyId })).Int("patientId");

    /// <summary>
    /// "paymoney" is sent as POST and every other action as PUT. All calls send transaction type 2,
    /// and only the status code is returned.
    /// </summary>
    Task<int> Pay(string action, int patientId, decimal amount, int paymentMethod = 0, int id = 0, int clinicBranchId = 1) => client.SendAsync(new(action == "paymoney" ? HttpMethod.Post : HttpMethod.Put,
        "/PatientMoneyTransaction/" + action) { Content = JsonContent.Create(new { patientMoneyTransactionId = id, patientId, amount, paymentMethod, clinicBranchId, transactionType = 2 }) }).Code();

    /// <summary>
    /// Every bill nets 90 (total 100 less discount 10) and is dated 2024-03-10 at 15:00.
    /// </summary>
    void Bill(int patientId, int? companyId = null) => factory.Add(new SalesBill { ClinicId = 1, ClinicBranchId = 1, ClinicStockId = 1, PatientId = patientId, CompanyId = companyId, Date = new(2024, 3, 10, 15, 0, 0), Total = 100, Discount = 10 });

    [Fact]
    public async Task Patients_SearchAndSearchByTerm()
    {
        var other = await Patient("Other Omar");
        var id = await Patient("Searchable Sara");
        Assert.Equal(id, (await client.Post("/Patient/Search", new { fullName = "searchable" })).Row().Int("patientId"));
        // Upper-case "SARA" matches "Searchable Sara", and includeIds adds the other patient.
        Assert.Equal([other, id], (await client.Get($"/Patient/SearchByTerm?term=SARA&includeIds={other}")).Ints("patientId").Order());
    }

    [Fact]
    public async Task UploadPatientFile_InsertsEveryRowAndRefusesOtherFiles()
    {
        Task<HttpResponseMessage> Upload(string name) => client.PostAsync("/Patient/UploadPatientFile",
            new MultipartFormDataContent { { new ByteArrayContent(Xlsx.Build(["N", "M", "G", "E", "M2"], ["Ivy", "1001234567", "", "", ""])), "File", name } });
        Assert.Equal("+201001234567", (await (await Upload("p.xlsx")).Json())[0].Str("mobile"));
        // The same content under a .csv name is refused.
        Assert.Equal(400, await Upload("p.csv").Code());
    }

    [Fact]
    public async Task InactivePatient_LeavesOutPatientsWithAVisitInThePeriod()
    {
        var visited = await Patient("Visited Vera");
        var idle = await Patient("Idle Ian");
        Bill(visited);
        // The bill at 15:00 on the end date still counts, so the whole last day is inside the
        // period.
        var period = new { from = "2024-03-01", to = "2024-03-10", recordPerPage = 1000 };
        var ids = (await client.Post("/Patient/InactivePatient", period)).GetProperty("data").Ints("patientId");
        Assert.True(ids.Contains(idle) && !ids.Contains(visited));
        Assert.Contains("Idle Ian", await client.PostAsJsonAsync("/Patient/ExportInactivePatientReport", period).Text());
    }

    [Fact]
    public async Task Summery_BalancesPaymentsRefundsAndCosts()
    {
        var id = await Patient("Summed Sam");
        Bill(id);
        factory.Add(new OperationRecord { ClinicId = 1, ClinicBranchId = 1, PatientId = id, Operation = new() { ClinicId = 1 }, Price = 40, Discount = 5 });
        Assert.Equal("200 200 200", $"{await Pay("paymoney", id, 50)} {await Pay("paymoney", id, 30, 1)} {await Pay("refund", id, 5)}");
        var summery = await client.Get($"/Patient/Summery/{id}");
        // Final cost 125 = 90 for the bill + 35 for the record (40 − 5). Money −50 = −(125 − 50 −
        // 30 + 5).
        Assert.Equal("50 30 125 5 -50 1 1", summery.Str("paidCash", "paidVisa", "finalCost", "finalReturned",
            "money", "numberOfSalesBill", "numberOfOperationRecords"));
        Assert.Contains("<td>Overdue Receivables</td><td>-50", await client.PostAsJsonAsync("/Patient/PatientsSummeryReport", new { fullName = "summed sam" }).Text());
        Assert.Equal("-50", (await client.Post("/Patient/AllPatientsSummery", new { fullName = "summed sam" })).Row().Str("money"));
    }

    [Fact]
    public async Task Login_RefusesATakenUserName()
    {
        var second = await Patient("Login Lana");
        var first = await Patient("Login Lina");
        Task<int> Login(string action, int patientId) => client.PostAsJsonAsync("/Patient/" + action, new { patientId, userName = "lina", password = "p1" }).Code();
        // Both patients use the same user name, so the second patient is refused until the first
        // patient's user is deleted.
        Assert.Equal("200 400 200", $"{await Login("SetLoginCreditional", first)} {await Login("SetLoginCreditional", second)} {await Login("ChangePassword", first)}");
        Assert.Equal("200 200", $"{await client.GetAsync($"/Patient/DeletePatientUser/{first}").Code()} {await Login("SetLoginCreditional", second)}");
    }

    [Theory]
    [InlineData("PatientNote")]
    [InlineData("ReceptionNote")]
    public async Task Notes_GetByPatientIdNamesTheirWriters(string controller)
    {
        var id = await Patient("Noted Nour");
        await client.Post($"/{controller}/insert", new { patientId = id, note = "first" });
        // The writer's name is the signed-in administrator's.
        Assert.Equal("first Administrator", (await client.Get($"/{controller}/getbypatientid/{id}"))[0].Str("note", "createdName"));
    }

    [Fact]
    public async Task PatientMoney_EditKeepsTheTypeDeleteUndoesCashRefundIsCapped()
    {
        var id = await Patient("Paying Pia");
        await Pay("paymoney", id, 40);
        async Task<int> Find(HealthyPlusCore.Enums.MoneyTransactionTypeEnum type) =>
            (await client.Post("/PatientMoneyTransaction/Search", new { patientId = id, transactionType = type })).Row().Int("patientMoneyTransactionId");
        var pay = await Find(PatientPayment);
        // The payment is edited to 60. A refund of 61 exceeds it and is refused, a refund of 60
        // succeeds, and an unknown branch is refused.
        Assert.Equal("200 400 200 400", $"{await Pay("edit", id, 60, id: pay)} {await Pay("refund", id, 61)} {await Pay("refund", id, 60)} {await Pay("paymoney", id, 5, clinicBranchId: 9999)}");
        // The edited payment stays a payment at +60, and the refund is −60.
        Assert.Equal("60 -60", $"{factory.Cash(PatientPayment, pay)} {factory.Cash(PatientRefund, await Find(PatientRefund))}");
        await client.DeleteAsync($"/PatientMoneyTransaction/delete/{pay}");
        Assert.Equal(0, factory.Cash(PatientPayment, pay));
    }

    [Fact]
    public async Task Companies_OweWhatIsChargedToThemLessWhatTheyPaid()
    {
        var company = (await client.Post("/Company/insert", new { name = "Insurer" })).Int("companyId");
        Bill(await Patient("Covered Cora", company), company);
        factory.CreateUser("no-company", "pw");
        // A user created without company permission gets 403.
        Assert.Equal(403, await (await factory.SignIn("no-company", "pw")).GetAsync($"/Company/getbyid/{company}").Code());
        var paid = (await client.Post("/CompanyMoneyTransaction/insert", new { companyId = company, amount = 70, clinicBranchId = 1 })).Int("companyMoneyTransactionId");
        // A company payment is expected in the ledger as money coming in, unlike a doctor payment.
        Assert.Equal(70, factory.Cash(CompanyPayment, paid));
        // The bill charged to the company nets 90. With 70 paid, 20 remains, from one covered
        // patient.
        Assert.Equal("1 90 70 20", (await client.Post("/Company/CompaniesStatistics", new { companyId = company })).Row().Str("patientsCount", "owed", "paid", "remaining"));
        Assert.Equal("90 70", (await client.Post("/CompanyMoneyTransaction/Statistics", new { companyId = company }))[0].Str("owed", "paid"));
        await client.DeleteAsync($"/CompanyMoneyTransaction/delete/{paid}");
        Assert.Equal(0, factory.Cash(CompanyPayment, paid));
    }
}
