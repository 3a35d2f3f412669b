using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using HealthyPlusCore.Enums;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.OperationSection;
using HealthyPlusModel.PatientSection;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class MedicalStaffTests(ApiFactory factory)
{
    private ClinicBranch Branch() => factory.Db(db => db.Set<ClinicBranch>().OrderBy(b => b.ClinicBranchId).First());

    private async Task<int> Doctor(HttpClient client, string name) =>
        (await (await client.PostAsJsonAsync("/Doctor/insert", new { name })).Json()).GetProperty("doctorId").GetInt32();

    private (int category, int operation) Operation(int duration) => factory.Db(db =>
    {
        var category = new OperationCategory { ClinicId = Branch().ClinicId, Name = "cat" };
        var operation = new Operation { ClinicId = category.ClinicId, Name = "op", Price = 100, Duration = duration };
        db.Add(category);
        db.SaveChanges();
        operation.OperationCategoryId = category.OperationCategoryId;
        db.Add(operation);
        db.SaveChanges();
        return (category.OperationCategoryId, operation.OperationId);
    });

    private int Record(int doctorId, int operationId) => factory.Db(db =>
    {
        var branch = Branch();
        var record = new OperationRecord { ClinicId = branch.ClinicId, ClinicBranchId = branch.ClinicBranchId, Patient = new Patient { ClinicId = branch.ClinicId, FullName = "p" },
            OperationId = operationId, DoctorId = doctorId, Date = DateTime.Now, Price = 200, Discount = 50 };
        db.Add(record);
        db.SaveChanges();
        return record.OperationRecordId;
    });

    [Fact]
    public async Task Doctors_SearchLookupAndToggle()
    {
        var client = await factory.SignIn();
        var id = await Doctor(client, "Lookup Doctor");
        var page = await (await client.PostAsJsonAsync("/Doctor/Search", new { name = "Lookup Doc" })).Json();
        Assert.Equal(id, page.GetProperty("data")[0].GetProperty("doctorId").GetInt32());
        Assert.Single((await (await client.GetAsync($"/Doctor/SearchByTerm?term=zzz&includeIds={id}")).Json()).EnumerateArray());
        Assert.Equal(0, (await (await client.GetAsync("/Doctor/SearchByTerm?term=a&includeIds=x")).Json()).GetArrayLength());
        (await client.GetAsync($"/Doctor/ToggelDoctorToShowPatientNumber/{id}")).EnsureSuccessStatusCode();
        Assert.True((await (await client.GetAsync($"/Doctor/getbyid/{id}")).Json()).GetProperty("showPatientNumber").GetBoolean());
    }

    [Fact]
    public async Task Doctors_UploadImportsAllRowsOrNone()
    {
        var client = await factory.SignIn();
        HttpContent File(params string[][] rows) => new MultipartFormDataContent
            { { new ByteArrayContent(Xlsx.Build(rows.Select(r => r.Concat(Enumerable.Repeat("", 13 - r.Length)).ToArray()).ToArray())), "file", "doctors.xlsx" } };
        var header = Enumerable.Range(0, 13).Select(i => "c" + i).ToArray();
        var rows = await (await client.PostAsync("/Doctor/UploadDoctorFile", File(header, ["Upload One", "1001234567", "1"], ["Upload Two", "-", "", "", "", "", "", "", "", "", "", "", "Cairo"]))).Json();
        Assert.Equal("+201001234567", rows[0].GetProperty("mobile").GetString());
        Assert.Equal(("-", "Cairo"), (rows[1].GetProperty("mobile").GetString(), rows[1].GetProperty("address").GetString()));
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/Doctor/UploadDoctorFile", File(header, ["Upload Three", "1", "1"], ["Upload Four", "1", "male"]))).StatusCode);
        Assert.Equal(0, factory.Db(db => db.Set<Doctor>().Count(d => d.Name == "Upload Three")));
    }

    [Fact]
    public async Task Doctors_LoginCredentials()
    {
        var client = await factory.SignIn();
        var id = await Doctor(client, "Login Doctor");
        var other = await Doctor(client, "Other Doctor");
        (await client.PostAsJsonAsync("/Doctor/SetLoginCreditional", new { doctorId = id, userName = "dr-login", password = "one" })).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/Doctor/SetLoginCreditional", new { doctorId = other, userName = "dr-login", password = "x" })).StatusCode);
        var hash = factory.Db(db => db.Set<Doctor>().Find(id).PasswordHash);
        (await client.PostAsJsonAsync("/Doctor/ChangePassword", new { doctorId = id, password = "two" })).EnsureSuccessStatusCode();
        Assert.NotEqual(hash, factory.Db(db => db.Set<Doctor>().Find(id).PasswordHash));
        var export = await client.PostAsJsonAsync("/Doctor/ExportDoctorsLoginCredentials", new { name = "Login Doctor" });
        Assert.Contains("dr-login", await export.Content.ReadAsStringAsync());
        (await client.GetAsync($"/Doctor/DeleteDoctorUser/{id}")).EnsureSuccessStatusCode();
        Assert.Null(factory.Db(db => db.Set<Doctor>().Find(id).UserName));
    }

    [Fact]
    public async Task Nurses_CrudSearchAndLookup()
    {
        var client = await factory.SignIn();
        var id = (await (await client.PostAsJsonAsync("/Nurse/insert", new { name = "Nurse One" })).Json()).GetProperty("nurseId").GetInt32();
        (await client.PutAsJsonAsync("/Nurse/edit", new { nurseId = id, name = "Nurse Renamed" })).EnsureSuccessStatusCode();
        Assert.Equal(1, (await (await client.PostAsJsonAsync("/Nurse/Search", new { name = "Nurse Renamed" })).Json()).GetProperty("total").GetInt32());
        Assert.Single((await (await client.GetAsync("/Nurse/SearchByTerm?term=Nurse Ren")).Json()).EnumerateArray());
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/Nurse/SearchByTerm?term=a&includeIds=x")).StatusCode);
        (await client.DeleteAsync($"/Nurse/delete/{id}")).EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task WorkingTimes_EditReplacesExceptions()
    {
        var client = await factory.SignIn();
        var doctorId = await Doctor(client, "Working Doctor");
        var body = new { doctorId, clinicBranchId = Branch().ClinicBranchId, day = 1, from = "09:00:00", to = "17:00:00",
            doctorWorkingTimeException = new[] { new { date = "2030-01-07", from = (string)null, to = (string)null } } };
        var created = await (await client.PostAsJsonAsync("/DoctorWorkingTime/insert", body)).Json();
        var id = created.GetProperty("doctorWorkingTimeId").GetInt32();
        var edited = new { doctorWorkingTimeId = id, body.doctorId, body.clinicBranchId, day = 2, body.from, body.to,
            doctorWorkingTimeException = new[] { new { date = "2030-01-08", from = "10:00:00", to = "12:00:00" } } };
        (await client.PutAsJsonAsync("/DoctorWorkingTime/edit", edited)).EnsureSuccessStatusCode();
        var row = (await (await client.PostAsJsonAsync("/DoctorWorkingTime/Search", new { doctorId })).Json()).GetProperty("data")[0];
        Assert.Equal(2, row.GetProperty("day").GetInt32());
        Assert.Equal("10:00:00", row.GetProperty("doctorWorkingTimeException").EnumerateArray().Single().GetProperty("from").GetString());
    }

    [Fact]
    public async Task OperationTimes_DoctorTimeElseDefault()
    {
        var client = await factory.SignIn();
        var doctorId = await Doctor(client, "Timed Doctor");
        var (_, own) = Operation(30);
        var (_, fallback) = Operation(45);
        (await client.PostAsJsonAsync("/DoctorOperationTime/insert", new { doctorId, operationId = own, time = 20 })).EnsureSuccessStatusCode();
        Assert.Equal(20, (await (await client.GetAsync($"/DoctorOperationTime/CalculateDoctorOperationTime/{own}/{doctorId}")).Json()).GetInt32());
        Assert.Equal(65, (await (await client.PostAsJsonAsync($"/DoctorOperationTime/CalculateDoctorOperationTime/{doctorId}", new[] { own, fallback })).Json()).GetInt32());
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"/DoctorOperationTime/CalculateDoctorOperationTime/0/{doctorId}")).StatusCode);
    }

    [Fact]
    public async Task Ratios_OperationBeforeCategory_AndStatistics()
    {
        var client = await factory.SignIn();
        var doctorId = await Doctor(client, "Ratio Doctor");
        var (category, operation) = Operation(0);
        var (_, other) = Operation(0);
        factory.Db(db => db.Set<Operation>().Where(o => o.OperationId == other).ExecuteUpdate(s => s.SetProperty(o => o.OperationCategoryId, category)));
        await client.PostAsJsonAsync("/DoctorOperationRatio/insert", new { doctorId, operationCategoryId = category, ratio = 7 });
        await client.PostAsJsonAsync("/DoctorOperationRatio/insert", new { doctorId, operationId = operation, isPercentage = true, ratio = 10 });
        var names = (await (await client.PostAsJsonAsync("/DoctorOperationRatio/Search", new { doctorId })).Json()).GetProperty("data");
        Assert.Contains(names.EnumerateArray(), r => r.GetProperty("opName").GetString() == "op");
        var (first, second) = (Record(doctorId, operation), Record(doctorId, other));
        (await client.GetAsync($"/DoctorOperationRatio/UpdateDoctorRatio/{first}")).EnsureSuccessStatusCode();
        var bulk = await (await client.PostAsJsonAsync("/DoctorOperationRatio/BulkUpdateDoctorRatios/bulk-update", new[] { second, second, 0 })).Json();
        Assert.Equal((2, 1), (bulk.GetProperty("total").GetInt32(), bulk.GetProperty("updated").GetInt32()));
        Assert.Equal([15m, 7m], factory.Db(db => db.Set<OperationRecord>().Where(r => r.DoctorId == doctorId).OrderBy(r => r.OperationRecordId).Select(r => r.DoctorRatio).ToList()));

        var payment = await (await client.PostAsJsonAsync("/DoctorMoneyTransaction/insert", new { doctorId, clinicBranchId = Branch().ClinicBranchId, amount = 12, date = DateTime.Now })).Json();
        var paymentId = payment.GetProperty("doctorMoneyTransactionId").GetInt32();
        Assert.Equal(-12m, factory.Db(db => db.Set<ClinicMoneyTransaction>().Single(t => t.TransactionType == MoneyTransactionTypeEnum.DoctorPayment && t.SourceId == paymentId).Amount));
        var stats = (await (await client.PostAsJsonAsync("/DoctorMoneyTransaction/Statistics", new { doctorId })).Json())[0];
        Assert.Equal((22m, 12m, 10m), (stats.GetProperty("dues").GetDecimal(), stats.GetProperty("paid").GetDecimal(), stats.GetProperty("remaining").GetDecimal()));
        Assert.Equal(1, (await (await client.PostAsJsonAsync("/DoctorMoneyTransaction/Search", new { doctorId })).Json()).GetProperty("total").GetInt32());
        (await client.DeleteAsync($"/DoctorMoneyTransaction/delete/{paymentId}")).EnsureSuccessStatusCode();
        Assert.False(factory.Db(db => db.Set<ClinicMoneyTransaction>().Any(t => t.TransactionType == MoneyTransactionTypeEnum.DoctorPayment && t.SourceId == paymentId)));
    }
}
