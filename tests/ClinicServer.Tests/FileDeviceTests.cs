using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models.ClinicSection.ClinicConfig;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.OperationSection;
using HealthyPlusModel.PatientSection;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class FileDeviceTests(ApiFactory factory)
{
    private HttpClient client;

    private void UseProvider(FileStorageProviderEnum provider)
    {
        var value = JsonSerializer.Serialize(new GeneralConfig { StorageProvider = provider });
        factory.Db(db => db.Set<ClinicConfig>().Where(c => c.ClinicId == 1).ExecuteUpdate(s => s.SetProperty(c => c.Value, value)));
    }

    private async Task<(int, int, int)> Setup(string name)
    {
        client = await factory.SignIn();
        var operation = new Operation { ClinicId = 1, Name = name };
        var record = new OperationRecord { ClinicId = 1, ClinicBranchId = 1, Patient = new Patient { ClinicId = 1, FullName = name }, Operation = operation, Date = DateTime.Now };
        factory.Db(db => db.Add(record).Context.SaveChanges());
        return (record.PatientId, record.OperationRecordId, await Id(client.PostAsJsonAsync("/Device/insert", new { name }), "deviceId"));
    }

    private async Task<JsonElement> Post(string path, object body) => await (await client.PostAsJsonAsync(path, body)).Json();

    private static async Task<int> Id(Task<HttpResponseMessage> response, string key) => (await (await response).Json()).GetProperty(key).GetInt32();

    private async Task<HttpResponseMessage> Form(string path, string file, params (string, object)[] fields)
    {
        var form = new MultipartFormDataContent();
        if (file != null)
            form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(file)), "File", "scan.txt");
        foreach (var (key, value) in fields)
            form.Add(new StringContent(value.ToString()), key);
        return await client.PostAsync(path, form);
    }

    [Theory]
    [InlineData(FileStorageProviderEnum.Azure)]
    [InlineData(FileStorageProviderEnum.AWS)]
    [InlineData(FileStorageProviderEnum.GoogleDrive)]
    public async Task FileJobs_StoreOpenAndDeleteOnEachProvider(FileStorageProviderEnum provider)
    {
        UseProvider(provider);
        var (patientId, recordId, deviceId) = await Setup("Files " + provider);
        (await Form("/PatientFile/Insert", "x-ray", ("PatientId", patientId), ("OperationRecordId", recordId), ("Name", "X-ray"))).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.BadRequest, (await Form("/PatientFile/Insert", "x", ("PatientId", patientId + 1), ("OperationRecordId", recordId))).StatusCode);
        var file = (await Post("/PatientFile/Search", new { patientId, page = 1, recordPerPage = 5 })).GetProperty("data").EnumerateArray().Single();
        var id = file.GetProperty("patientFileId").GetInt32();
        Assert.Equal((int)provider, file.GetProperty("fileStorageProviderId").GetInt32());
        UseProvider(provider == FileStorageProviderEnum.Azure ? FileStorageProviderEnum.AWS : FileStorageProviderEnum.Azure);
        Assert.Equal("x-ray", await client.GetStringAsync($"/PatientFile/GetById/{id}"));
        var url = await client.GetStringAsync($"/PatientFile/GetURLByPatientFileId/get-url/{id}");
        Assert.Equal("x-ray", await new HttpClient().GetStringAsync(url));
        (await client.PutAsJsonAsync("/PatientFile/edit", new { patientFileId = id, name = "Scan" })).EnsureSuccessStatusCode();
        (await client.DeleteAsync($"/PatientFile/delete/{id}")).EnsureSuccessStatusCode();
        Assert.False((await new HttpClient().GetAsync(url)).IsSuccessStatusCode);

        UseProvider(provider);
        var logId = await Id(Form("/DeviceDailyLog/InsertOpeningReading", "meter", ("DeviceId", deviceId), ("LogDate", "2026-03-01"), ("Reading", 10)), "deviceDailyLogId");
        var photoId = await Id(Form("/DeviceDailyLog/UploadReadingPhoto", "closing", ("DeviceDailyLogId", logId), ("ReadingTypeId", 1)), "deviceDailyLogAttachmentId");
        Assert.Equal("closing", await client.GetStringAsync($"/DeviceDailyLog/GetAttachment/get-attachment/{photoId}"));
        url = await client.GetStringAsync($"/DeviceDailyLog/GetAttachmentUrl/get-attachment-url/{photoId}");
        Assert.Equal("closing", await new HttpClient().GetStringAsync(url));
    }

    [Fact]
    public async Task DeviceLaser_CrudSearchStatisticsAndExport()
    {
        var (patientId, recordId, deviceId) = await Setup("Laser patient");
        var shot = new { deviceLaserId = 0, deviceId, operationRecordId = recordId, patientId, date = "2026-04-02T10:00:00", shots = 120 };
        var id = await Id(client.PostAsJsonAsync("/DeviceLaser/insert", shot), "deviceLaserId");
        await Post("/DeviceLaser/insert", shot with { shots = 80 });
        (await client.PutAsJsonAsync("/DeviceLaser/edit", shot with { deviceLaserId = id, shots = 150 })).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/DeviceLaser/insert", shot with { patientId = patientId + 1 })).StatusCode);
        var filter = new { deviceId, page = 1, recordPerPage = 5 };
        Assert.Equal(2, (await Post("/DeviceLaser/Search", filter)).GetProperty("total").GetInt32());
        var stat = (await Post("/DeviceLaser/GetStatistics", filter)).EnumerateArray().Single();
        Assert.Equal((230, "Laser patient"), (stat.GetProperty("shots").GetInt32(), stat.GetProperty("operationName").GetString()));
        client.DefaultRequestHeaders.Add("Lang", "ar");
        var report = await (await client.PostAsJsonAsync("/DeviceLaser/ExportDeviceLaserReport", filter)).Content.ReadAsStringAsync();
        Assert.Contains("<th>عدد الطلقات</th>", report);
        Assert.Contains("<td>150</td>", report);
        (await client.DeleteAsync($"/DeviceLaser/delete/{id}")).EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task DailyLog_ClosingSetsVarianceThatStaysPendingUntilResolved()
    {
        var (patientId, recordId, deviceId) = await Setup("Meter patient");
        await Post("/DeviceLaser/insert", new { deviceId, operationRecordId = recordId, patientId, date = "2026-05-03T09:00:00", shots = 30 });
        var opening = () => Form("/DeviceDailyLog/InsertOpeningReading", null, ("DeviceId", deviceId), ("LogDate", "2026-05-03"), ("Reading", 1000));
        var logId = await Id(opening(), "deviceDailyLogId");
        var closing = (long reading) => Form("/DeviceDailyLog/InsertClosingReading", null, ("DeviceDailyLogId", logId), ("Reading", reading));
        var pending = () => Id(client.GetAsync("/DeviceDailyLog/GetPendingIssuesCount/pending-issues-count"), "count");
        var resolve = () => client.PostAsJsonAsync("/DeviceDailyLog/ResolveVariance", new { deviceDailyLogId = logId });
        var before = await pending();
        Assert.Equal([HttpStatusCode.BadRequest, HttpStatusCode.BadRequest], [(await opening()).StatusCode, (await resolve()).StatusCode]);
        var closed = await (await closing(1050)).Json();
        Assert.Equal("20 1 2", $"{closed.GetProperty("variance")} {closed.GetProperty("varianceTypeId")} {closed.GetProperty("statusId")}");
        Assert.Equal((HttpStatusCode.BadRequest, before + 1), ((await closing(1030)).StatusCode, await pending()));

        var detail = await (await client.GetAsync($"/DeviceDailyLog/GetDayDetail/get-day-detail/{logId}")).Json();
        Assert.Equal((30, 1), (detail.GetProperty("log").GetProperty("recordedShots").GetInt32(), detail.GetProperty("lasers").GetArrayLength()));
        var board = await Post("/DeviceDailyLog/GetDashboard", new { date = "2026-05-03" });
        Assert.Contains(board.EnumerateArray(), d => d.GetProperty("deviceId").GetInt32() == deviceId && d.GetProperty("log").GetProperty("deviceDailyLogId").GetInt32() == logId);
        Assert.Equal(1, (await Post("/DeviceDailyLog/Search", new { deviceId, statusId = 2, page = 1, recordPerPage = 5 })).GetProperty("total").GetInt32());

        Assert.Equal(3, await Id(resolve(), "statusId"));
        Assert.Equal(before, await pending());
    }
}
