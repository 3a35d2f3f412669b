/*
 * Exercises the clinic API's file storage and device endpoints end to end for clinic 1. Use
 * rewrites the clinic's stored configuration to choose a storage provider. Setup seeds an
 * operation record through the factory and creates a device through the API. Form posts multipart
 * bodies with an optional text file. The file test changes provider between upload and read, and
 * the other two tests cover laser shot rows and the daily meter log with its variance workflow.
 */
using System.Text;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models.ClinicSection.ClinicConfig;
using Microsoft.EntityFrameworkCore;

namespace ClinicServer.Tests;

[Collection("api")]
public class FileDeviceTests(ApiFactory fixture) : ApiTest(fixture)
{
    /// <summary>
    /// Overwrites Value on clinic 1's config rows with a JSON GeneralConfig holding only this
    /// provider. ExecuteUpdate runs as one bulk update, so nothing is loaded or tracked, and every
    /// later request in the test sees the new provider.
    /// </summary>
    void Use(FileStorageProviderEnum provider)
    {
        var value = JsonSerializer.Serialize(new GeneralConfig { StorageProvider = provider });
        factory.Db(db => db.Set<ClinicConfig>().Where(config => config.ClinicId == 1).ExecuteUpdate(s => s.SetProperty(config => config.Value, value)));
    }

    /// <summary>
    /// Returns the new patient id, operation record id and device id. The operation gets the given
    /// name, which the laser statistics later report back as operationName.
    /// </summary>
    async Task<(int, int, int)> Setup(string name)
    {
        var record = factory.Add(new OperationRecord { ClinicId = 1, ClinicBranchId = 1, Patient = new() { ClinicId = 1 }, Operation = new() { ClinicId = 1, Name = name } });
        return (record.PatientId, record.OperationRecordId, (await client.Post("/Device/insert", new { name })).Int("deviceId"));
    }

    /// <summary>
    /// Sends the UTF-8 bytes of the given text under the form field "File", named scan.txt, so
    /// tests can read the stored file back and compare it as a string. A null file sends only the
    /// fields, and each field value goes through ToString, so numbers become plain text parts.
    /// </summary>
    Task<HttpResponseMessage> Form(string path, string file, params (string, object)[] fields)
    {
        var form = new MultipartFormDataContent();
        if (file != null)
            form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(file)), "File", "scan.txt");
        foreach (var (key, value) in fields)
            form.Add(new StringContent(value.ToString()), key);
        return client.PostAsync(path, form);
    }

    [Theory]
    [InlineData(FileStorageProviderEnum.Azure)]
    [InlineData(FileStorageProviderEnum.AWS)]
    [InlineData(FileStorageProviderEnum.GoogleDrive)]
    public async Task FileJobs_StoreOpenAndDeleteOnEachProvider(FileStorageProviderEnum provider)
    {
        Use(provider);
        var (patientId, recordId, deviceId) = await Setup("Files");
        // The second upload names a patient one past the record's own, so record and patient
        // disagree and the API answers 400, while the first answers 200.
        var (good, bad) = (await Form("/PatientFile/Insert", "x-ray", ("PatientId", patientId), ("OperationRecordId", recordId)).Code(),
            await Form("/PatientFile/Insert", "x", ("PatientId", patientId + 1), ("OperationRecordId", recordId)).Code());
        // Single fails unless exactly one file exists for the patient, which also shows the
        // refused upload stored nothing.
        var id = (await client.Post("/PatientFile/Search", new { patientId })).GetProperty("data").EnumerateArray().Single().Int("patientFileId");
        // Switches to a provider other than the upload's before reading, so the URL and content
        // below are expected to still reach the file saved under the first provider.
        Use(provider == FileStorageProviderEnum.Azure ? FileStorageProviderEnum.AWS : FileStorageProviderEnum.Azure);
        var url = await client.GetStringAsync($"/PatientFile/GetURLByPatientFileId/get-url/{id}");
        // The URL is fetched with a fresh HttpClient that has no sign-in, so the link itself must
        // give access; both reads return the uploaded text.
        Assert.Equal("200 400 x-ray x-ray", $"{good} {bad} {await client.GetStringAsync($"/PatientFile/GetById/{id}")} {await new HttpClient().GetStringAsync(url)}");
        // A user whose only right on the patient-file part is CreditNote is refused the edit with
        // 403.
        Assert.Equal(403, await (await factory.SignInWith((PartTypeEnum.PatientFile, PermissionTypeEnum.CreditNote))).PutAsJsonAsync("/PatientFile/edit", new { patientFileId = id }).Code());
        // After the delete, the earlier URL is expected to stop answering with success, so the
        // stored object goes away and not just the row.
        Assert.Equal("200 200 False", $"{await client.PutAsJsonAsync("/PatientFile/edit", new { patientFileId = id, name = "Scan" }).Code()} " +
            $"{await client.DeleteAsync($"/PatientFile/delete/{id}").Code()} {(await new HttpClient().GetAsync(url)).IsSuccessStatusCode}");

        // Device log attachments go through the provider under test: the opening reading carries
        // one photo and a second is uploaded for the same log.
        Use(provider);
        var logId = (await (await Form("/DeviceDailyLog/InsertOpeningReading", "meter", ("DeviceId", deviceId), ("LogDate", "2026-03-01"), ("Reading", 10))).Json()).Int("deviceDailyLogId");
        var photoId = (await (await Form("/DeviceDailyLog/UploadReadingPhoto", "closing", ("DeviceDailyLogId", logId), ("ReadingTypeId", 1))).Json()).Int("deviceDailyLogAttachmentId");
        url = await client.GetStringAsync($"/DeviceDailyLog/GetAttachmentUrl/get-attachment-url/{photoId}");
        Assert.Equal("closing closing", $"{await client.GetStringAsync($"/DeviceDailyLog/GetAttachment/get-attachment/{photoId}")} {await new HttpClient().GetStringAsync(url)}");
    }

    [Fact]
    public async Task DeviceLaser_CrudSearchStatisticsAndExport()
    {
        var (patientId, recordId, deviceId) = await Setup("Laser op");
        var shot = new { deviceLaserId = 0, deviceId, operationRecordId = recordId, patientId, date = "2026-04-02T10:00:00", shots = 120 };
        // Two shot rows of 120 and 80 are stored, then the first is edited to 150, so the device
        // statistic below sums 150 + 80 = 230.
        var id = (await client.Post("/DeviceLaser/insert", shot)).Int("deviceLaserId");
        await client.Post("/DeviceLaser/insert", shot with { shots = 80 });
        await client.Put("/DeviceLaser/edit", shot with { deviceLaserId = id, shots = 150 });
        // A patient that is not the operation record's patient is refused with 400.
        Assert.Equal(400, await client.PostAsJsonAsync("/DeviceLaser/insert", shot with { patientId = patientId + 1 }).Code());
        var filter = new { deviceId };
        // Single expects one statistics row for the device, and Str joins the named properties
        // with spaces.
        Assert.Equal("230 Laser op", (await client.Post("/DeviceLaser/GetStatistics", filter)).EnumerateArray().Single().Str("shots", "operationName"));
        // The Lang header stays on the shared client, and the exported HTML is checked for the
        // Arabic shots header and the edited count of 150.
        client.DefaultRequestHeaders.Add("Lang", "ar");
        var report = await client.PostAsJsonAsync("/DeviceLaser/ExportDeviceLaserReport", filter).Text();
        Assert.True(report.Contains("<th>عدد الطلقات</th>") && report.Contains("<td>150</td>"));
        Assert.Equal(200, await client.DeleteAsync($"/DeviceLaser/delete/{id}").Code());
    }

    [Fact]
    public async Task DailyLog_ClosingSetsVarianceThatStaysPendingUntilResolved()
    {
        var (patientId, recordId, deviceId) = await Setup("Meter");
        // A laser row of 30 shots on the log date gives the recorded-shot figure that the closing
        // reading is compared against.
        await client.Post("/DeviceLaser/insert", new { deviceId, operationRecordId = recordId, patientId, date = "2026-05-03T09:00:00", shots = 30 });
        Task<HttpResponseMessage> Opening() => Form("/DeviceDailyLog/InsertOpeningReading", null, ("DeviceId", deviceId), ("LogDate", "2026-05-03"), ("Reading", 1000));
        var logId = (await (await Opening()).Json()).Int("deviceDailyLogId");
        Task<HttpResponseMessage> Closing(long reading) => Form("/DeviceDailyLog/InsertClosingReading", null, ("DeviceDailyLogId", logId), ("Reading", reading));
        async Task<int> Pending() => (await client.Get("/DeviceDailyLog/GetPendingIssuesCount/pending-issues-count")).Int("count");
        Task<HttpResponseMessage> Resolve() => client.PostAsJsonAsync("/DeviceDailyLog/ResolveVariance", new { deviceDailyLogId = logId });
        // Other tests may leave pending issues, so the count is taken as a baseline first.
        var before = await Pending();
        // A second opening for the same device and date is refused, and so is resolving a log that
        // has no variance yet.
        Assert.Equal("400 400", $"{await Opening().Code()} {await Resolve().Code()}");
        // Closing at 1050 after opening at 1000 gives a meter difference of 50. Against 30
        // recorded shots that is a variance of 20, and the log comes back with varianceTypeId 1
        // and statusId 2.
        Assert.Equal("20 1 2", (await (await Closing(1050)).Json()).Str("variance", "varianceTypeId", "statusId"));
        // A second closing on the same log is refused, and the variance adds one to the pending
        // count.
        Assert.Equal($"400 {before + 1}", $"{await Closing(1030).Code()} {await Pending()}");
        Assert.Equal(30, (await client.Get($"/DeviceDailyLog/GetDayDetail/get-day-detail/{logId}")).GetProperty("log").Int("recordedShots"));
        var board = await client.Post("/DeviceDailyLog/GetDashboard", new { date = "2026-05-03" });
        Assert.Contains(board.EnumerateArray(), d => d.Int("deviceId") == deviceId && d.GetProperty("log").Int("deviceDailyLogId") == logId);
        Assert.Equal(1, (await client.Post("/DeviceDailyLog/Search", new { deviceId, statusId = 2 })).Int("total"));
        // Resolving moves the log to status 3 and brings the pending count back to the baseline.
        Assert.Equal(3, (await (await Resolve()).Json()).Int("statusId"));
        Assert.Equal(before, await Pending());
    }
}
