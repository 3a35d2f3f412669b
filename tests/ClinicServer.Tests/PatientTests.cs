using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using HealthyPlusCore.Enums;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.StockTransactionSection.Sales;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class PatientTests(ApiFactory factory)
{
    private async Task<(HttpClient, int)> Patient(string name, int? companyId = null)
    {
        var client = await factory.SignIn();
        var patient = await (await client.PostAsJsonAsync("/Patient/insert", new { fullName = name, mobile = "01" + name.Length, companyId })).Json();
        return (client, patient.GetProperty("patientId").GetInt32());
    }

    private int Branch() => factory.Db(db => db.Set<ClinicBranch>().First().ClinicBranchId);

    private decimal[] Cash(MoneyTransactionTypeEnum type, int sourceId) => factory.Db(db =>
        db.Set<ClinicMoneyTransaction>().Where(t => t.TransactionType == type && t.SourceId == sourceId).Select(t => t.Amount).ToArray());

    private void Bill(int patientId, DateTime date, int? companyId = null) => factory.Db(db =>
    {
        db.Add(new SalesBill { ClinicId = 1, PatientId = patientId, CompanyId = companyId, Date = date, Total = 100, Discount = 10 });
        return db.SaveChanges();
    });

    [Fact]
    public async Task Patients_SearchAndSearchByTerm()
    {
        var (client, id) = await Patient("Searchable Sara");
        var page = await (await client.PostAsJsonAsync("/Patient/Search", new { fullName = "searchable", page = 1, recordPerPage = 5 })).Json();
        Assert.Equal(id, page.GetProperty("data")[0].GetProperty("patientId").GetInt32());
        var (_, other) = await Patient("Other Omar");
        var picked = await (await client.GetAsync($"/Patient/SearchByTerm?term=SARA&includeIds={other}")).Json();
        Assert.Equal(new[] { id, other }, picked.EnumerateArray().Select(p => p.GetProperty("patientId").GetInt32()).Order().ToArray());
    }

    [Fact]
    public async Task UploadPatientFile_InsertsEveryRowAndRefusesOtherFiles()
    {
        var client = await factory.SignIn();
        var xlsx = Xlsx.Build(["Name", "Mobile", "Gender", "Email", "Mobile2", "Address", "Note"], ["Imported Ivy", "1001234567", "2", "ivy@x.io", "", "Cairo", "vip"]);
        HttpContent Form(string name) => new MultipartFormDataContent { { new ByteArrayContent(xlsx), "File", name } };
        var res = await (await client.PostAsync("/Patient/UploadPatientFile", Form("p.xlsx"))).Json();
        Assert.Equal("+201001234567", res[0].GetProperty("mobile").GetString());
        Assert.Equal(2, res[0].GetProperty("genderId").GetInt32());
        Assert.Equal("vip", res[0].GetProperty("note").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/Patient/UploadPatientFile", Form("p.csv"))).StatusCode);
    }

    [Fact]
    public async Task InactivePatient_LeavesOutPatientsWithAVisitInThePeriod()
    {
        var (client, idle) = await Patient("Idle Ian");
        var (_, visited) = await Patient("Visited Vera");
        Bill(visited, new DateTime(2024, 3, 10, 15, 0, 0));
        var period = new { from = "2024-03-01", to = "2024-03-10", recordPerPage = 1000 };
        var ids = (await (await client.PostAsJsonAsync("/Patient/InactivePatient", period)).Json()).GetProperty("data").EnumerateArray().Select(p => p.GetProperty("patientId").GetInt32());
        Assert.Contains(idle, ids);
        Assert.DoesNotContain(visited, ids);
        var file = await client.PostAsJsonAsync("/Patient/ExportInactivePatientReport", period);
        Assert.Contains("Idle Ian", await file.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Summery_BalancesPaymentsRefundsAndCosts()
    {
        var (client, id) = await Patient("Summed Sam");
        Bill(id, DateTime.Now);
        foreach (var (method, amount) in new[] { (0, 50), (1, 30) })
            Assert.True((await client.PostAsJsonAsync("/PatientMoneyTransaction/paymoney", new { patientId = id, amount, paymentMethod = method, clinicBranchId = Branch(), date = DateTime.Now })).IsSuccessStatusCode);
        (await client.PutAsJsonAsync("/PatientMoneyTransaction/refund", new { patientId = id, amount = 5, clinicBranchId = Branch(), date = DateTime.Now })).EnsureSuccessStatusCode();
        var s = await (await client.GetAsync($"/Patient/Summery/{id}")).Json();
        Assert.Equal([50m, 30m, 90m, 5m, -15m, 1m], new[] { "paidCash", "paidVisa", "finalCost", "finalReturned", "money", "numberOfSalesBill" }.Select(p => s.GetProperty(p).GetDecimal()));
        var all = await (await client.PostAsJsonAsync("/Patient/AllPatientsSummery", new { fullName = "summed sam" })).Json();
        Assert.Equal(-15m, all.GetProperty("data")[0].GetProperty("money").GetDecimal());
        var report = await (await client.PostAsJsonAsync("/Patient/PatientsSummeryReport", new { fullName = "summed sam" })).Content.ReadAsStringAsync();
        Assert.Contains("<td>Overdue Receivables</td><td>-15", report);
    }

    [Fact]
    public async Task Login_RefusesATakenUserName()
    {
        var (client, first) = await Patient("Login Lina");
        var (_, second) = await Patient("Login Lana");
        (await client.PostAsJsonAsync("/Patient/SetLoginCreditional", new { patientId = first, userName = "lina", password = "p1" })).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/Patient/SetLoginCreditional", new { patientId = second, userName = "lina", password = "p2" })).StatusCode);
        (await client.PostAsJsonAsync("/Patient/ChangePassword", new { patientId = first, password = "p3" })).EnsureSuccessStatusCode();
        (await client.GetAsync($"/Patient/DeletePatientUser/{first}")).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/Patient/ChangePassword", new { patientId = first, password = "p4" })).StatusCode);
        (await client.PostAsJsonAsync("/Patient/SetLoginCreditional", new { patientId = second, userName = "lina", password = "p2" })).EnsureSuccessStatusCode();
    }

    [Theory]
    [InlineData("PatientNote")]
    [InlineData("ReceptionNote")]
    public async Task Notes_GetByPatientIdNamesTheirWriters(string controller)
    {
        var (client, id) = await Patient("Noted Nour");
        var note = await (await client.PostAsJsonAsync($"/{controller}/insert", new { patientId = id, note = "first" })).Json();
        var key = char.ToLower(controller[0]) + controller[1..] + "Id";
        (await client.PutAsJsonAsync($"/{controller}/edit", new Dictionary<string, object> { [key] = note.GetProperty(key).GetInt32(), ["patientId"] = id, ["note"] = "second" })).EnsureSuccessStatusCode();
        var notes = await (await client.GetAsync($"/{controller}/getbypatientid/{id}")).Json();
        Assert.Equal(("second", "Administrator", "Administrator"), (notes[0].GetProperty("note").GetString(), notes[0].GetProperty("createdName").GetString(), notes[0].GetProperty("modifiedName").GetString()));
    }

    [Fact]
    public async Task PatientMoney_EditSearchDeleteAndRefundLimit()
    {
        var (client, id) = await Patient("Paying Pia");
        (await client.PostAsJsonAsync("/PatientMoneyTransaction/paymoney", new { patientId = id, amount = 40, clinicBranchId = Branch(), date = DateTime.Now })).EnsureSuccessStatusCode();
        var search = new { patientId = id, transactionType = MoneyTransactionTypeEnum.PatientPayment };
        var pay = (await (await client.PostAsJsonAsync("/PatientMoneyTransaction/Search", search)).Json()).GetProperty("data")[0];
        var payId = pay.GetProperty("patientMoneyTransactionId").GetInt32();
        (await client.PutAsJsonAsync("/PatientMoneyTransaction/edit", new { patientMoneyTransactionId = payId, patientId = id, amount = 60, transactionType = 2, clinicBranchId = Branch(), date = DateTime.Now })).Json();
        Assert.Equal([60m], Cash(MoneyTransactionTypeEnum.PatientPayment, payId));
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsJsonAsync("/PatientMoneyTransaction/refund", new { patientId = id, amount = 61, clinicBranchId = Branch(), date = DateTime.Now })).StatusCode);
        (await client.PutAsJsonAsync("/PatientMoneyTransaction/refund", new { patientId = id, amount = 60, clinicBranchId = Branch(), date = DateTime.Now })).EnsureSuccessStatusCode();
        var refund = (await (await client.PostAsJsonAsync("/PatientMoneyTransaction/Search", new { patientId = id, transactionType = MoneyTransactionTypeEnum.PatientRefund })).Json()).GetProperty("data")[0];
        Assert.Equal([-60m], Cash(MoneyTransactionTypeEnum.PatientRefund, refund.GetProperty("patientMoneyTransactionId").GetInt32()));
        (await client.DeleteAsync($"/PatientMoneyTransaction/delete/{payId}")).EnsureSuccessStatusCode();
        Assert.Empty(Cash(MoneyTransactionTypeEnum.PatientPayment, payId));
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/PatientMoneyTransaction/paymoney", new { patientId = id, amount = 5, clinicBranchId = 9999, date = DateTime.Now })).StatusCode);
    }

    [Fact]
    public async Task Companies_StatisticsOweWhatTheirPatientsCostLessWhatTheyPaid()
    {
        var client = await factory.SignIn();
        var company = (await (await client.PostAsJsonAsync("/Company/insert", new { name = "Insurer" })).Json()).GetProperty("companyId").GetInt32();
        var (_, id) = await Patient("Covered Cora", company);
        Bill(id, DateTime.Now, company);
        var paid = await (await client.PostAsJsonAsync("/CompanyMoneyTransaction/insert", new { companyId = company, amount = 70, clinicBranchId = Branch(), date = DateTime.Now })).Json();
        Assert.Equal([70m], Cash(MoneyTransactionTypeEnum.CompanyPayment, paid.GetProperty("companyMoneyTransactionId").GetInt32()));
        var stats = await (await client.PostAsJsonAsync("/Company/CompaniesStatistics", new { companyId = company })).Json();
        var row = stats.GetProperty("data")[0];
        Assert.Equal([1m, 90m, 70m, 20m], new[] { "patientsCount", "owed", "paid", "remaining" }.Select(p => row.GetProperty(p).GetDecimal()));
        var period = await (await client.PostAsJsonAsync("/CompanyMoneyTransaction/Statistics", new { companyId = company, to = "2000-01-01" })).Json();
        Assert.Equal(0m, period[0].GetProperty("owed").GetDecimal());
        Assert.Equal(1, (await (await client.PostAsJsonAsync("/CompanyMoneyTransaction/Search", new { companyId = company })).Json()).GetProperty("total").GetInt32());
    }
}
