using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using static HealthyPlusCore.Enums.MoneyTransactionTypeEnum;
using HealthyPlusCore.Enums;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.StockTransactionSection.Sales;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class PatientTests(ApiFactory factory)
{
    private async Task<(HttpClient, int)> Patient(string name, int? companyId = null)
    {
        var client = await factory.SignIn();
        return (client, (await Post(client, "/Patient/insert", new { fullName = name, companyId })).GetProperty("patientId").GetInt32());
    }

    private Task<HttpResponseMessage> Pay(HttpClient client, string action, object body)
    {
        var json = JsonSerializer.SerializeToNode(body).AsObject();
        json["clinicBranchId"] ??= factory.Db(db => db.Set<ClinicBranch>().First().ClinicBranchId);
        json["date"] = DateTime.Now;
        return action.EndsWith("edit") || action.EndsWith("refund") ? client.PutAsJsonAsync("/" + action, json) : client.PostAsJsonAsync("/" + action, json);
    }

    private decimal[] Cash(MoneyTransactionTypeEnum type, int sourceId) => factory.Db(db =>
        db.Set<ClinicMoneyTransaction>().Where(t => t.TransactionType == type && t.SourceId == sourceId).Select(t => t.Amount).ToArray());

    private void Bill(int patientId, DateTime date, int? companyId = null) => factory.Db(db =>
    {
        db.Add(new SalesBill { ClinicId = 1, ClinicBranchId = 1, ClinicStockId = 1, PatientId = patientId, CompanyId = companyId, Date = date, Total = 100, Discount = 10 });
        return db.SaveChanges();
    });

    private static async Task<JsonElement> Post(HttpClient client, string path, object body) => await (await client.PostAsJsonAsync(path, body)).Json();

    private static JsonElement Row(JsonElement page) => page.GetProperty("data")[0];

    [Fact]
    public async Task Patients_SearchAndSearchByTerm()
    {
        var (client, id) = await Patient("Searchable Sara");
        Assert.Equal(id, Row(await Post(client, "/Patient/Search", new { fullName = "searchable" })).GetProperty("patientId").GetInt32());
        var (_, other) = await Patient("Other Omar");
        var picked = await (await client.GetAsync($"/Patient/SearchByTerm?term=SARA&includeIds={other}")).Json();
        Assert.Equal([id, other], picked.EnumerateArray().Select(p => p.GetProperty("patientId").GetInt32()).Order());
    }

    [Fact]
    public async Task UploadPatientFile_InsertsEveryRowAndRefusesOtherFiles()
    {
        var client = await factory.SignIn();
        var xlsx = Xlsx.Build(["Name", "Mobile", "Gender", "Email", "Mobile2", "Note"], ["Ivy", "1001234567", "2", "ivy@x.io", "", "vip"]);
        HttpContent Form(string name) => new MultipartFormDataContent { { new ByteArrayContent(xlsx), "File", name } };
        var p = (await (await client.PostAsync("/Patient/UploadPatientFile", Form("p.xlsx"))).Json())[0];
        Assert.Equal(("+201001234567", 2, "vip"), (p.GetProperty("mobile").GetString(), p.GetProperty("genderId").GetInt32(), p.GetProperty("note").GetString()));
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/Patient/UploadPatientFile", Form("p.csv"))).StatusCode);
    }

    [Fact]
    public async Task InactivePatient_LeavesOutPatientsWithAVisitInThePeriod()
    {
        var (client, idle) = await Patient("Idle Ian");
        var (_, visited) = await Patient("Visited Vera");
        Bill(visited, new DateTime(2024, 3, 10, 15, 0, 0));
        var period = new { from = "2024-03-01", to = "2024-03-10", recordPerPage = 1000 };
        var ids = (await Post(client, "/Patient/InactivePatient", period)).GetProperty("data").EnumerateArray().Select(p => p.GetProperty("patientId").GetInt32());
        Assert.Contains(idle, ids);
        Assert.DoesNotContain(visited, ids);
        Assert.Contains("Idle Ian", await (await client.PostAsJsonAsync("/Patient/ExportInactivePatientReport", period)).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Summery_BalancesPaymentsRefundsAndCosts()
    {
        var (client, id) = await Patient("Summed Sam");
        Bill(id, DateTime.Now);
        factory.Db(db => db.Add(new OperationRecord { ClinicId = 1, ClinicBranchId = 1, PatientId = id, Operation = new() { ClinicId = 1, Name = "op" }, Price = 40, Discount = 5 }).Context.SaveChanges());
        (await Pay(client, "PatientMoneyTransaction/paymoney", new { patientId = id, amount = 50 })).EnsureSuccessStatusCode();
        (await Pay(client, "PatientMoneyTransaction/paymoney", new { patientId = id, amount = 30, paymentMethod = 1 })).EnsureSuccessStatusCode();
        (await Pay(client, "PatientMoneyTransaction/refund", new { patientId = id, amount = 5 })).EnsureSuccessStatusCode();
        var s = await (await client.GetAsync($"/Patient/Summery/{id}")).Json();
        Assert.Equal([50m, 30m, 125m, 5m, -50m, 1m, 1m], new[] { "paidCash", "paidVisa", "finalCost", "finalReturned", "money", "numberOfSalesBill", "numberOfOperationRecords" }.Select(p => s.GetProperty(p).GetDecimal()));
        var search = new { fullName = "summed sam" };
        Assert.Equal(-50m, Row(await Post(client, "/Patient/AllPatientsSummery", search)).GetProperty("money").GetDecimal());
        Assert.Contains("<td>Overdue Receivables</td><td>-50", await (await client.PostAsJsonAsync("/Patient/PatientsSummeryReport", search)).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Login_RefusesATakenUserName()
    {
        var (client, first) = await Patient("Login Lina");
        var (_, second) = await Patient("Login Lana");
        Task<HttpResponseMessage> Login(string action, int patientId) => client.PostAsJsonAsync("/Patient/" + action, new { patientId, userName = "lina", password = "p1" });
        (await Login("SetLoginCreditional", first)).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.BadRequest, (await Login("SetLoginCreditional", second)).StatusCode);
        (await Login("ChangePassword", first)).EnsureSuccessStatusCode();
        (await client.GetAsync($"/Patient/DeletePatientUser/{first}")).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.BadRequest, (await Login("ChangePassword", first)).StatusCode);
        (await Login("SetLoginCreditional", second)).EnsureSuccessStatusCode();
    }

    [Theory]
    [InlineData("PatientNote")]
    [InlineData("ReceptionNote")]
    public async Task Notes_GetByPatientIdNamesTheirWriters(string controller)
    {
        var (client, id) = await Patient("Noted Nour");
        var key = char.ToLower(controller[0]) + controller[1..] + "Id";
        var note = (await Post(client, $"/{controller}/insert", new { patientId = id, note = "first" })).GetProperty(key).GetInt32();
        (await client.PutAsJsonAsync($"/{controller}/edit", new Dictionary<string, object> { [key] = note, ["patientId"] = id, ["note"] = "second" })).EnsureSuccessStatusCode();
        var n = (await (await client.GetAsync($"/{controller}/getbypatientid/{id}")).Json())[0];
        Assert.Equal(("second", "Administrator", "Administrator"), (n.GetProperty("note").GetString(), n.GetProperty("createdName").GetString(), n.GetProperty("modifiedName").GetString()));
    }

    [Fact]
    public async Task PatientMoney_EditKeepsTheTypeDeleteUndoesCashRefundIsCapped()
    {
        var (client, id) = await Patient("Paying Pia");
        (await Pay(client, "PatientMoneyTransaction/paymoney", new { patientId = id, amount = 40 })).EnsureSuccessStatusCode();
        async Task<int> Find(MoneyTransactionTypeEnum type) => Row(await Post(client, "/PatientMoneyTransaction/Search", new { patientId = id, transactionType = type })).GetProperty("patientMoneyTransactionId").GetInt32();
        var pay = await Find(PatientPayment);
        (await Pay(client, "PatientMoneyTransaction/edit", new { patientMoneyTransactionId = pay, amount = 60, transactionType = 2 })).EnsureSuccessStatusCode();
        Assert.Equal([60m], Cash(PatientPayment, pay));
        Assert.Equal(HttpStatusCode.BadRequest, (await Pay(client, "PatientMoneyTransaction/refund", new { patientId = id, amount = 61 })).StatusCode);
        (await Pay(client, "PatientMoneyTransaction/refund", new { patientId = id, amount = 60 })).EnsureSuccessStatusCode();
        Assert.Equal([-60m], Cash(PatientRefund, await Find(PatientRefund)));
        (await client.DeleteAsync($"/PatientMoneyTransaction/delete/{pay}")).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.BadRequest, (await client.DeleteAsync($"/Patient/delete/{id}")).StatusCode);
        Assert.Empty(Cash(PatientPayment, pay));
        Assert.Equal(HttpStatusCode.BadRequest, (await Pay(client, "PatientMoneyTransaction/paymoney", new { patientId = id, amount = 5, clinicBranchId = 9999 })).StatusCode);
    }

    [Fact]
    public async Task Companies_OweWhatIsChargedToThemLessWhatTheyPaid()
    {
        var client = await factory.SignIn();
        var company = (await Post(client, "/Company/insert", new { name = "Insurer" })).GetProperty("companyId").GetInt32();
        Bill((await Patient("Covered Cora", company)).Item2, DateTime.Now, company);
        (await client.PutAsJsonAsync("/Company/edit", new { companyId = company, name = "Insurer 2" })).EnsureSuccessStatusCode();
        Assert.Equal("Insurer 2", (await (await client.GetAsync($"/Company/getbyid/{company}")).Json()).GetProperty("name").GetString());
        factory.CreateUser("no-company", "pw");
        Assert.Equal(HttpStatusCode.Forbidden, (await (await factory.SignIn("no-company", "pw")).GetAsync("/Company/getall")).StatusCode);
        var paid = (await (await Pay(client, "CompanyMoneyTransaction/insert", new { companyId = company, amount = 70 })).Json()).GetProperty("companyMoneyTransactionId").GetInt32();
        Assert.Equal([70m], Cash(CompanyPayment, paid));
        var row = Row(await Post(client, "/Company/CompaniesStatistics", new { companyId = company }));
        Assert.Equal([1m, 90m, 70m, 20m], new[] { "patientsCount", "owed", "paid", "remaining" }.Select(p => row.GetProperty(p).GetDecimal()));
        var before = await Post(client, "/CompanyMoneyTransaction/Statistics", new { companyId = company, to = "2000-01-01" });
        Assert.Equal(0m, before[0].GetProperty("owed").GetDecimal());
        Assert.Equal(1, (await Post(client, "/CompanyMoneyTransaction/Search", new { companyId = company })).GetProperty("total").GetInt32());
        (await client.DeleteAsync($"/CompanyMoneyTransaction/delete/{paid}")).EnsureSuccessStatusCode();
        Assert.Empty(Cash(CompanyPayment, paid));
    }
}
