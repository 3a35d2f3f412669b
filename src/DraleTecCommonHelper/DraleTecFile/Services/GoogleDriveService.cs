using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using DraleTecCommonHelper.DraleTecFile.Models;
using HealthyPlusCore.Models.PatientSection;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace DraleTecCommonHelper.DraleTecFile.Services
{
    public interface IGoogleDriveService
    {
        Task<FileData> UploadToGoogleDrive(DTOUploadFile file, string partType, int clinicId);
        Task<FileDownloadResult> DownloadFromGoogleDrive(int dataId, string backupPath, string partType, int clinicId);
        Task<bool> DeleteFile(int dataId, string backupPath, string partType, int clinicId);
        Task<string> GetURLByFileID(PatientFileViewModel file, HttpRequest request, string partType, int clinicId);
    }

    /// <summary>
    /// Drive v3 over REST: the BackupPath is the Drive file id, and the file's appProperties hold the
    /// partType, clinic and data id it is kept under.
    /// </summary>
    public class GoogleDriveService(IHttpClientFactory httpClientFactory, IConfiguration configuration) : IGoogleDriveService
    {
        private HttpClient Client()
        {
            var client = httpClientFactory.CreateClient("GoogleDrive");
            client.BaseAddress = new Uri(configuration["GoogleDrive:BaseUrl"]);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", configuration["GoogleDrive:AccessToken"]);
            return client;
        }

        private static Dictionary<string, string> Owner(int dataId, string partType, int clinicId) =>
            new() { ["partType"] = partType, ["clinicId"] = clinicId.ToString(), ["dataId"] = dataId.ToString() };

        private async Task<JsonElement?> Metadata(int dataId, string fileId, string partType, int clinicId)
        {
            var response = await Client().GetAsync($"drive/v3/files/{Uri.EscapeDataString(fileId)}?fields=id,name,mimeType,appProperties,webViewLink");
            if (!response.IsSuccessStatusCode)
                return null;
            var file = await response.Content.ReadFromJsonAsync<JsonElement>();
            var owner = file.TryGetProperty("appProperties", out var properties) ? properties.Deserialize<Dictionary<string, string>>() : null;
            return owner != null && Owner(dataId, partType, clinicId).All(p => owner.GetValueOrDefault(p.Key) == p.Value) ? file : null;
        }

        public async Task<FileData> UploadToGoogleDrive(DTOUploadFile file, string partType, int clinicId)
        {
            var name = Path.GetFileName(file.OriginalFileName);
            var media = new StreamContent(file.FileStream);
            media.Headers.ContentType = new MediaTypeHeaderValue(StorageFile.ContentType(name));
            using var content = new MultipartContent("related")
            {
                JsonContent.Create(new { name, mimeType = media.Headers.ContentType.MediaType, appProperties = Owner(file.DataId, partType, clinicId) }),
                media
            };
            var response = await Client().PostAsync("upload/drive/v3/files?uploadType=multipart&fields=id,webViewLink", content);
            if (!response.IsSuccessStatusCode)
                return null;
            var created = await response.Content.ReadFromJsonAsync<JsonElement>();
            return new FileData { Path = created.GetProperty("webViewLink").GetString(), BackupPath = created.GetProperty("id").GetString() };
        }

        public async Task<FileDownloadResult> DownloadFromGoogleDrive(int dataId, string backupPath, string partType, int clinicId)
        {
            var file = await Metadata(dataId, backupPath, partType, clinicId);
            if (file == null)
                return null;
            var response = await Client().GetAsync($"drive/v3/files/{Uri.EscapeDataString(backupPath)}?alt=media", HttpCompletionOption.ResponseHeadersRead);
            if (!response.IsSuccessStatusCode)
                return null;
            return new FileDownloadResult
            {
                Stream = await response.Content.ReadAsStreamAsync(),
                ContentType = file.Value.GetProperty("mimeType").GetString(),
                FileDownloadName = file.Value.GetProperty("name").GetString()
            };
        }

        public async Task<bool> DeleteFile(int dataId, string backupPath, string partType, int clinicId)
        {
            var response = await Client().DeleteAsync($"drive/v3/files/{Uri.EscapeDataString(backupPath)}");
            return response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.NotFound;
        }

        public async Task<string> GetURLByFileID(PatientFileViewModel file, HttpRequest request, string partType, int clinicId)
        {
            var metadata = await Metadata(file.PatientId, file.BackupPath, partType, clinicId);
            return metadata?.GetProperty("webViewLink").GetString();
        }
    }
}
