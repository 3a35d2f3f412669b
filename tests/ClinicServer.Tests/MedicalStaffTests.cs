using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using HealthyPlusCore.Enums;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.OperationSection;
using HealthyPlusModel.PatientSection;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class MedicalStaffTests(ApiFactory factory) : IAsyncLifetime
{
    private HttpClient c;
    private ClinicBranch branch;

    public async Task InitializeAsync()
    {
        c = await factory.SignIn();
        branch = factory.Db(db => db.Set<ClinicBranch>().OrderBy(b => b.ClinicBranchId).First());
    }

    public Task DisposeAsync() => Task.CompletedTask;

    private async Task<JsonElement> Post(string url, object body) => await (await c.PostAsJsonAsync(url, body)).Json();
    private async Task<JsonElement> Get(string url) => await (await c.GetAsync(url)).Json();
    private async Task Hit(string url) => (await c.GetAsync(url)).EnsureSuccessStatusCode();
    private async Task<int> Doctor(string name) => (await Post("/Doctor/insert", new { name })).GetProperty("doctorId").GetInt32();
    private T Db<T>(Func<HealthyPlusModel.ClinicDbContext, T> action) => factory.Db(action);

    private Operation Operation(int duration, int categoryId = 0) => Db(db =>
    {
        if (categoryId == 0)
        {
            var category = new OperationCategory { ClinicId = branch.ClinicId, Name = "cat" };
            db.Add(category);
            db.SaveChanges();
            categoryId = category.OperationCategoryId;
        }
        var operation = new Operation { ClinicId = branch.ClinicId, Name = "op", DefaultDuration = duration, OperationCategoryId = categoryId };
        db.Add(operation);
        db.SaveChanges();
        return operation;
    });

    private int Record(int doctorId, int operationId) => Db(db =>
    {
        var record = new OperationRecord { ClinicId = branch.ClinicId, ClinicBranchId = branch.ClinicBranchId, Patient = new Patient { ClinicId = branch.ClinicId },
            OperationId = operationId, DoctorId = doctorId, Date = DateTime.Now, Price = 200, Discount = 50 };
        db.Add(record);
        db.SaveChanges();
        return record.OperationRecordId;
    });

    [Fact]
    public async Task Doctors_SearchLookupAndToggle()
    {
        var id = await Doctor("Lookup Doctor");
        Assert.Equal(id, (await Post("/Doctor/Search", new { name = "Lookup Doc" })).GetProperty("data")[0].GetProperty("doctorId").GetInt32());
        Assert.Single((await Get($"/Doctor/SearchByTerm?term=zzz&includeIds={id}")).EnumerateArray());
        Assert.Equal(0, (await Get("/Doctor/SearchByTerm?term=a&includeIds=x")).GetArrayLength());
        await Hit($"/Doctor/ToggelDoctorToShowPatientNumber/{id}");
        Assert.True((await Get($"/Doctor/getbyid/{id}")).GetProperty("showPatientNumber").GetBoolean());
    }

    [Fact]
    public async Task Doctors_UploadImportsAllRowsOrNone()
    {
        HttpContent File(params string[][] rows) => new MultipartFormDataContent
            { { new ByteArrayContent(Xlsx.Build([Enumerable.Repeat("h", 13).ToArray(), .. rows.Select(r => r.Concat(Enumerable.Repeat("", 13 - r.Length)).ToArray())])), "file", "d.xlsx" } };
        var rows = await (await c.PostAsync("/Doctor/UploadDoctorFile", File(["Upload One", "1001234567", "1"], ["Upload Two", "-", "", "", "", "", "", "", "", "", "", "", "Cairo"]))).Json();
        Assert.Equal("+201001234567", rows[0].GetProperty("mobile").GetString());
        Assert.Equal(("-", "Cairo"), (rows[1].GetProperty("mobile").GetString(), rows[1].GetProperty("address").GetString()));
        Assert.Equal(HttpStatusCode.BadRequest, (await c.PostAsync("/Doctor/UploadDoctorFile", File(["Upload Three", "1", "1"], ["Upload Four", "1", "male"]))).StatusCode);
        Assert.False(Db(db => db.Set<Doctor>().Any(d => d.Name == "Upload Three")));
    }

    [Fact]
    public async Task Doctors_LoginCredentials()
    {
        var id = await Doctor("Login Doctor");
        string Hash() => Db(db => db.Set<Doctor>().Find(id).PasswordHash);
        (await c.PostAsJsonAsync("/Doctor/SetLoginCreditional", new { doctorId = id, userName = "dr-login", password = "one" })).EnsureSuccessStatusCode();
        var taken = await c.PostAsJsonAsync("/Doctor/SetLoginCreditional", new { doctorId = await Doctor("Other"), userName = "dr-login", password = "x" });
        Assert.Equal(HttpStatusCode.BadRequest, taken.StatusCode);
        var hash = Hash();
        (await c.PostAsJsonAsync("/Doctor/ChangePassword", new { doctorId = id, password = "two" })).EnsureSuccessStatusCode();
        Assert.NotEqual(hash, Hash());
        Assert.Contains("dr-login", await (await c.PostAsJsonAsync("/Doctor/ExportDoctorsLoginCredentials", new { name = "Login Doctor" })).Content.ReadAsStringAsync());
        await Hit($"/Doctor/DeleteDoctorUser/{id}");
        Assert.Null(Hash());
    }

    [Fact]
    public async Task Nurses_SearchAndLookup()
    {
        await Post("/Nurse/insert", new { name = "Nurse One" });
        Assert.Equal(1, (await Post("/Nurse/Search", new { name = "Nurse One" })).GetProperty("total").GetInt32());
        Assert.Single((await Get("/Nurse/SearchByTerm?term=Nurse One")).EnumerateArray());
        Assert.Equal(HttpStatusCode.BadRequest, (await c.GetAsync("/Nurse/SearchByTerm?term=a&includeIds=x")).StatusCode);
    }

    [Fact]
    public async Task WorkingTimes_EditReplacesExceptions()
    {
        var doctorId = await Doctor("Working Doctor");
        object Body(int id, int day, string from) => new { doctorWorkingTimeId = id, doctorId, branch.ClinicBranchId, day, from = "09:00:00", to = "17:00:00",
            doctorWorkingTimeException = new[] { new { date = "2030-01-07", from } } };
        var id = (await Post("/DoctorWorkingTime/insert", Body(0, 1, null))).GetProperty("doctorWorkingTimeId").GetInt32();
        (await c.PutAsJsonAsync("/DoctorWorkingTime/edit", Body(id, 2, "10:00:00"))).EnsureSuccessStatusCode();
        var row = (await Post("/DoctorWorkingTime/Search", new { doctorId })).GetProperty("data")[0];
        Assert.Equal(2, row.GetProperty("day").GetInt32());
        Assert.Equal("10:00:00", row.GetProperty("doctorWorkingTimeException").EnumerateArray().Single().GetProperty("from").GetString());
    }

    [Fact]
    public async Task OperationTimes_DoctorTimeElseDefault()
    {
        var doctorId = await Doctor("Timed Doctor");
        var (own, fallback) = (Operation(30).OperationId, Operation(45).OperationId);
        await Post("/DoctorOperationTime/insert", new { doctorId, operationId = own, time = 20 });
        Assert.Equal(20, (await Get($"/DoctorOperationTime/CalculateDoctorOperationTime/{own}/{doctorId}")).GetInt32());
        Assert.Equal(65, (await Post($"/DoctorOperationTime/CalculateDoctorOperationTime/{doctorId}", new[] { own, fallback })).GetInt32());
        Assert.Equal(HttpStatusCode.BadRequest, (await c.GetAsync($"/DoctorOperationTime/CalculateDoctorOperationTime/0/{doctorId}")).StatusCode);
    }

    [Fact]
    public async Task Ratios_OperationBeforeCategory_ThenPaymentsAndStatistics()
    {
        var doctorId = await Doctor("Ratio Doctor");
        var operation = Operation(0);
        var other = Operation(0, operation.OperationCategoryId);
        await Post("/DoctorOperationRatio/insert", new { doctorId, operation.OperationCategoryId, ratio = 7 });
        await Post("/DoctorOperationRatio/insert", new { doctorId, operation.OperationId, isPercentage = true, ratio = 10 });
        Assert.Equal(["cat", "op"], (await Post("/DoctorOperationRatio/Search", new { doctorId })).GetProperty("data").EnumerateArray()
            .Select(r => r.GetProperty("opCategoryName").GetString() ?? r.GetProperty("opName").GetString()));
        var (first, second) = (Record(doctorId, operation.OperationId), Record(doctorId, other.OperationId));
        await Hit($"/DoctorOperationRatio/UpdateDoctorRatio/{first}");
        var bulk = await Post("/DoctorOperationRatio/BulkUpdateDoctorRatios/bulk-update", new[] { second, second, 0 });
        Assert.Equal((2, 1), (bulk.GetProperty("total").GetInt32(), bulk.GetProperty("updated").GetInt32()));
        Assert.Equal([15m, 7m], Db(db => db.Set<OperationRecord>().Where(r => r.DoctorId == doctorId).OrderBy(r => r.OperationRecordId).Select(r => r.DoctorRatio).ToList()));

        object Pay(int? clinicLockerId) => new { doctorId, branch.ClinicBranchId, clinicLockerId, amount = 12, date = DateTime.Now };
        Assert.Equal(HttpStatusCode.BadRequest, (await c.PostAsJsonAsync("/DoctorMoneyTransaction/insert", Pay(-1))).StatusCode);
        var id = (await Post("/DoctorMoneyTransaction/insert", Pay(null))).GetProperty("doctorMoneyTransactionId").GetInt32();
        decimal[] Cash() => Db(db => db.Set<ClinicMoneyTransaction>().Where(t => t.TransactionType == MoneyTransactionTypeEnum.DoctorPayment && t.SourceId == id).Select(t => t.Amount).ToArray());
        Assert.Equal([-12m], Cash());
        var stats = (await Post("/DoctorMoneyTransaction/Statistics", new { doctorId }))[0];
        Assert.Equal((22m, 12m, 10m), (stats.GetProperty("dues").GetDecimal(), stats.GetProperty("paid").GetDecimal(), stats.GetProperty("remaining").GetDecimal()));
        Assert.Equal(1, (await Post("/DoctorMoneyTransaction/Search", new { doctorId })).GetProperty("total").GetInt32());
        (await c.DeleteAsync($"/DoctorMoneyTransaction/delete/{id}")).EnsureSuccessStatusCode();
        Assert.Empty(Cash());
    }
}
