/*
 * Covers doctors, nurses, doctor working times, per-doctor operation durations, doctor operation
 * ratios and doctor payments through the API. Operations, categories and operation records are
 * seeded directly through the factory. The ratio test sets ratios first, then records, then
 * payments, because the asserted dues come from those ratios applied to the records.
 */
using static HealthyPlusCore.Enums.MoneyTransactionTypeEnum;

namespace ClinicServer.Tests;

[Collection("api")]
public class MedicalStaffTests(ApiFactory fixture) : ApiTest(fixture)
{
    async Task<int> Doctor(string name) => (await client.Post("/Doctor/insert", new { name })).Int("doctorId");
    /// <summary>
    /// Adds a new category unless a positive categoryId is given. The ratio test passes one so that
    /// a second operation shares the first one's category.
    /// </summary>
    Operation NewOperation(int duration, int categoryId = 0) => factory.Add(new Operation { ClinicId = 1, Name = "op", DefaultDuration = duration,
        OperationCategoryId = categoryId > 0 ? categoryId : factory.Add(new OperationCategory { ClinicId = 1, Name = "cat" }).OperationCategoryId });
    /// <summary>
    /// Each record gets its own new patient and nets 150 (price 200 less discount 50).
    /// </summary>
    int Record(int doctorId, int operationId) => factory.Add(new OperationRecord { ClinicId = 1, ClinicBranchId = 1, Patient = new() { ClinicId = 1 },
        OperationId = operationId, DoctorId = doctorId, Price = 200, Discount = 50 }).OperationRecordId;

    [Fact]
    public async Task Doctors_SearchLookupAndToggle()
    {
        var id = await Doctor("Lookup Doctor");
        Assert.Equal(id, (await client.Post("/Doctor/Search", new { name = "Lookup Doc" })).Row().Int("doctorId"));
        // The term "zzz" matches nothing, so the 1 is the included doctor. A non-numeric
        // includeIds is expected to yield an empty array, not an error.
        Assert.Equal("1 0", $"{(await client.Get($"/Doctor/SearchByTerm?term=zzz&includeIds={id}")).GetArrayLength()} {(await client.Get("/Doctor/SearchByTerm?includeIds=x")).GetArrayLength()}");
        await client.GetAsync($"/Doctor/ToggelDoctorToShowPatientNumber/{id}");
        // A single toggle is expected to leave the flag True.
        Assert.Equal("True", (await client.Get($"/Doctor/getbyid/{id}")).Str("showPatientNumber"));
    }

    [Fact]
    public async Task Doctors_UploadImportsAllRowsOrNone()
    {
        // Builds a workbook with a 13-cell header row and one 13-cell row per gender: the name
        // "Upload <gender>", a local mobile number, the gender, then ten empty cells.
        HttpContent File(params string[] genders) => new MultipartFormDataContent { { new ByteArrayContent(Xlsx.Build([Enumerable.Repeat("h", 13).ToArray(),
            .. genders.Select(g => (string[])["Upload " + g, "1001234567", g, .. new string[10]])])), "file", "d.xlsx" } };
        // The returned mobile carries the +20 prefix added to the uploaded number.
        Assert.Equal("+201001234567", (await (await client.PostAsync("/Doctor/UploadDoctorFile", File("1"))).Json())[0].Str("mobile"));
        Assert.Equal(400, await client.PostAsync("/Doctor/UploadDoctorFile", File("2", "male")).Code());
        // The "male" row makes the whole upload fail, and the valid "Upload 2" row before it must
        // not be saved either.
        Assert.False(factory.Db(db => db.Set<Doctor>().Any(d => d.Name == "Upload 2")));
    }

    [Fact]
    public async Task Doctors_LoginCredentials()
    {
        var id = await Doctor("Login Doctor");
        string Hash() => factory.Db(db => db.Set<Doctor>().Find(id).PasswordHash);
        // Every call uses the same user name, so the second doctor's attempt collides with the
        // first doctor's credentials.
        Task<int> Login(string action, int doctorId) => client.PostAsJsonAsync("/Doctor/" + action, new { doctorId, userName = "dr-login", password = action }).Code();
        Assert.Equal("200 400 200", $"{await Login("SetLoginCreditional", id)} {await Login("SetLoginCreditional", await Doctor("Other"))} {await Login("ChangePassword", id)}");
        Assert.Contains("dr-login", await client.PostAsJsonAsync("/Doctor/ExportDoctorsLoginCredentials", new { name = "Login Doctor" }).Text());
        await client.GetAsync($"/Doctor/DeleteDoctorUser/{id}");
        // Deleting the doctor's user is expected to clear the stored password hash.
        Assert.Null(Hash());
    }

    [Fact]
    public async Task Nurses_SearchAndLookup()
    {
        await client.Post("/Nurse/insert", new { name = "Nurse One" });
        Assert.Equal(1, (await client.Post("/Nurse/Search", new { name = "Nurse One" })).Int("total"));
        // Unlike the doctor lookup, a non-numeric includeIds here is expected to return 400.
        Assert.Equal(400, await client.GetAsync("/Nurse/SearchByTerm?term=a&includeIds=x").Code());
    }

    [Fact]
    public async Task WorkingTimes_EditReplacesExceptions()
    {
        var doctorId = await Doctor("Working Doctor");
        // Builds a body with one exception on a fixed date. The insert sends a null "from" and the
        // edit sends 10:00.
        object Body(int id, string from) => new { doctorWorkingTimeId = id, doctorId, clinicBranchId = 1, doctorWorkingTimeException = new[] { new { date = "2030-01-07", from } } };
        await client.Put("/DoctorWorkingTime/edit", Body((await client.Post("/DoctorWorkingTime/insert", Body(0, null))).Int("doctorWorkingTimeId"), "10:00:00"));
        var row = (await client.Post("/DoctorWorkingTime/Search", new { doctorId })).Row();
        // Single shows that the edit replaced the inserted exception instead of adding a second
        // one.
        Assert.Equal("10:00:00", row.GetProperty("doctorWorkingTimeException").EnumerateArray().Single().Str("from"));
    }

    [Fact]
    public async Task OperationTimes_DoctorTimeElseDefault()
    {
        var doctorId = await Doctor("Timed Doctor");
        var (own, fallback) = (NewOperation(30).OperationId, NewOperation(45).OperationId);
        await client.Post("/DoctorOperationTime/insert", new { doctorId, operationId = own, time = 20 });
        Assert.Equal(20, (await client.Get($"/DoctorOperationTime/CalculateDoctorOperationTime/{own}/{doctorId}")).GetInt32());
        // 65 = 20 (the doctor's own time for the first operation) + 45 (the second operation's
        // default, since the doctor has no time for it).
        Assert.Equal(65, (await client.Post($"/DoctorOperationTime/CalculateDoctorOperationTime/{doctorId}", new[] { own, fallback })).GetInt32());
        Assert.Equal(400, await client.GetAsync($"/DoctorOperationTime/CalculateDoctorOperationTime/0/{doctorId}").Code());
    }

    [Fact]
    public async Task Ratios_OperationBeforeCategory_ThenPaymentsAndStatistics()
    {
        var doctorId = await Doctor("Ratio Doctor");
        var operation = NewOperation(0);
        // A fixed ratio of 7 on the category, followed by a 10% ratio on the operation itself.
        await client.Post("/DoctorOperationRatio/insert", new { doctorId, operation.OperationCategoryId, ratio = 7 });
        await client.Post("/DoctorOperationRatio/insert", new { doctorId, operation.OperationId, isPercentage = true, ratio = 10 });
        // Rows carry either a category name or an operation name, and the category row is expected
        // first.
        Assert.Equal(["cat", "op"], (await client.Post("/DoctorOperationRatio/Search", new { doctorId })).GetProperty("data").EnumerateArray()
            .Select(r => r.GetProperty("opCategoryName").GetString() ?? r.GetProperty("opName").GetString()));
        // The first record uses the operation with its own 10% ratio. The second uses a new
        // operation in the same category, so only the category's 7 applies to it.
        var (first, second) = (Record(doctorId, operation.OperationId), Record(doctorId, NewOperation(0, operation.OperationCategoryId).OperationId));
        await client.GetAsync($"/DoctorOperationRatio/UpdateDoctorRatio/{first}");
        // The 0 id is skipped, so exactly one record is reported updated.
        Assert.Equal(1, (await client.Post("/DoctorOperationRatio/BulkUpdateDoctorRatios/bulk-update", new[] { second, 0 })).Int("updated"));

        object Pay(int? clinicLockerId) => new { doctorId, clinicBranchId = 1, clinicLockerId, amount = 12 };
        Assert.Equal(400, await client.PostAsJsonAsync("/DoctorMoneyTransaction/insert", Pay(-1)).Code());
        var id = (await client.Post("/DoctorMoneyTransaction/insert", Pay(null))).Int("doctorMoneyTransactionId");
        // A doctor payment is expected in the cash ledger as money going out.
        Assert.Equal(-12, factory.Cash(DoctorPayment, id));
        // Dues are 22 = 15 (10% of 200 − 50) + 7. With 12 paid, 10 remains, and the search finds
        // one transaction.
        Assert.Equal("22 12 10 1", $"{(await client.Post("/DoctorMoneyTransaction/Statistics", new { doctorId }))[0].Str("dues", "paid", "remaining")} {(await client.Post("/DoctorMoneyTransaction/Search", new { doctorId })).Str("total")}");
        await client.DeleteAsync($"/DoctorMoneyTransaction/delete/{id}");
        Assert.Equal(0, factory.Cash(DoctorPayment, id));
    }
}
