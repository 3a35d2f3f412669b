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
    private void UseProvider(FileStorageProviderEnum provider)
    {
        var value = JsonSerializer.Serialize(new GeneralConfig { StorageProvider = provider });
        factory.Db(db => db.Set<ClinicConfig>().Where(c => c.ClinicId == 1).ExecuteUpdate(s => s.SetProperty(c => c.Value, value)));
    }

    private async Task<(HttpClient, int, int, int)> Setup(string name)
    {
        var (patientId, recordId) = factory.Db(db =>
        {
            var patient = new Patient { ClinicId = 1, FullName = name };
            var operation = new Operation { ClinicId = 1, Name = "Laser " + name };
            db.AddRange(patient, operation);
            db.SaveChanges();
            var record = new OperationRecord { ClinicId = 1, ClinicBranchId = db.Set<ClinicBranch>().First().ClinicBranchId, PatientId = patient.PatientId, OperationId = operation.OperationId, Date = DateTime.Now };
            db.Add(record);
            db.SaveChanges();
            return (patient.PatientId, record.OperationRecordId);
        });
        var client = await factory.SignIn();
        return (client, patientId, recordId, await Id(client.PostAsJsonAsync("/Device/insert", new { name }), "deviceId"));
    }

    private static async Task<int> Id(Task<HttpResponseMessage> response, string key) => (await (await response).Json()).GetProperty(key).GetInt32();

    private static MultipartFormDataContent Form(string file, params (string, object)[] fields)
    {
        var form = new MultipartFormDataContent();
        if (file != null)
            form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(file)), "File", "scan.txt");
        foreach (var (key, value) in fields)
            form.Add(new StringContent(value.ToString()), key);
        return form;
    }

    [Theory]
    [InlineData(FileStorageProviderEnum.Azure)]
    [InlineData(FileStorageProviderEnum.AWS)]
    [InlineData(FileStorageProviderEnum.GoogleDrive)]
    public async Task FileJobs_StoreOpenAndDeleteOnEachProvider(FileStorageProviderEnum provider)
    {
        UseProvider(provider);
        var (client, patientId, recordId, deviceId) = await Setup("Files " + provider);
        var r = await client.PostAsync("/PatientFile/Insert", Form("x-ray " + provider, ("PatientId", patientId), ("OperationRecordId", recordId), ("Name", "X-ray")));
        Assert.True(r.IsSuccessStatusCode, await r.Content.ReadAsStringAsync());
        var file = (await (await client.PostAsJsonAsync("/PatientFile/Search", new { patientId, page = 1, recordPerPage = 5 })).Json()).GetProperty("data")[0];
        var id = file.GetProperty("patientFileId").GetInt32();
        Assert.Equal((int)provider, file.GetProperty("fileStorageProviderId").GetInt32());
        Assert.Equal("x-ray " + provider, await client.GetStringAsync($"/PatientFile/GetById/{id}"));
        var url = await client.GetStringAsync($"/PatientFile/GetURLByPatientFileId/get-url/{id}");
        Assert.Equal("x-ray " + provider, await new HttpClient().GetStringAsync(url));
        Assert.Equal("Scan", (await (await client.PutAsJsonAsync("/PatientFile/edit", new { patientFileId = id, name = "Scan" })).Json()).GetProperty("name").GetString());

        UseProvider(provider == FileStorageProviderEnum.Azure ? FileStorageProviderEnum.AWS : FileStorageProviderEnum.Azure);
        (await client.DeleteAsync($"/PatientFile/delete/{id}")).EnsureSuccessStatusCode();
        Assert.False((await new HttpClient().GetAsync(url)).IsSuccessStatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"/PatientFile/GetById/{id}")).StatusCode);

        UseProvider(provider);
        var logId = await Id(client.PostAsync("/DeviceDailyLog/InsertOpeningReading", Form("meter", ("DeviceId", deviceId), ("LogDate", "2026-03-01"), ("Reading", 10))), "deviceDailyLogId");
        var photoId = await Id(client.PostAsync("/DeviceDailyLog/UploadReadingPhoto", Form("closing meter", ("DeviceDailyLogId", logId), ("ReadingTypeId", 1))), "deviceDailyLogAttachmentId");
        Assert.Equal("closing meter", await client.GetStringAsync($"/DeviceDailyLog/GetAttachment/get-attachment/{photoId}"));
        url = await client.GetStringAsync($"/DeviceDailyLog/GetAttachmentUrl/get-attachment-url/{photoId}");
        Assert.Equal("closing meter", await new HttpClient().GetStringAsync(url));
        var detail = await (await client.GetAsync($"/DeviceDailyLog/GetDayDetail/get-day-detail/{logId}")).Json();
        Assert.Equal(2, detail.GetProperty("attachments").GetArrayLength());
    }
}
