/*
 * Stores files in Google Drive through its REST API, using a named HttpClient with a configured
 * base address and bearer token. An upload sends metadata and content together and returns the
 * file's web link plus a BackupPath that begins with the Drive file id. Download, delete and link
 * each take that id from the BackupPath to locate the file. HTTP failures come back as null or
 * false; they don't throw.
 */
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
    /// Drive v3 over REST. The BackupPath is "{Drive file id}/{name}"; the file's appProperties tell
    /// the partType, clinic and data id it is kept under.
    /// </summary>
    public class GoogleDriveService(IHttpClientFactory httpClientFactory, IConfiguration configuration) : IGoogleDriveService
    {
        /// <summary>
        /// The factory hands out a new HttpClient each time, so setting BaseAddress and the auth
        /// header here affects only this call.
        /// </summary>
        private HttpClient Client()
        {
            var client = httpClientFactory.CreateClient("GoogleDrive");
            client.BaseAddress = new Uri(configuration["GoogleDrive:BaseUrl"]);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", configuration["GoogleDrive:AccessToken"]);
            return client;
        }

        /// <summary>
        /// Only the id before the first slash is used, escaped; "abc/scan.pdf" gives
        /// "drive/v3/files/abc".
        /// </summary>
        private static string FileUrl(string backupPath) => "drive/v3/files/" + Uri.EscapeDataString(backupPath.Split('/')[0]);

        public async Task<FileData> UploadToGoogleDrive(DTOUploadFile file, string partType, int clinicId)
        {
            // Any directory parts of the original name are dropped.
            var name = Path.GetFileName(file.OriginalFileName);
            var media = new StreamContent(file.FileStream);
            media.Headers.ContentType = new MediaTypeHeaderValue(StorageFile.ContentType(name));
            // Drive appProperties hold string values only, so the ids are turned into text.
            var appProperties = new { partType, clinicId = clinicId.ToString(), dataId = file.DataId.ToString() };
            // A multipart/related body with the JSON metadata first and the file content second,
            // which is the order Drive's multipart upload expects.
            using var content = new MultipartContent("related") { JsonContent.Create(new { name, appProperties }), media };
            // fields limits the response to the new file's id and web link.
            var response = await Client().PostAsync("upload/drive/v3/files?uploadType=multipart&fields=id,webViewLink", content);
            if (!response.IsSuccessStatusCode)
                return null;
            var created = await response.Content.ReadFromJsonAsync<JsonElement>();
            // The BackupPath is "id/name", so the id part can be found again later and the file
            // name is kept for downloads.
            return new FileData { Path = created.GetProperty("webViewLink").GetString(), BackupPath = $"{created.GetProperty("id").GetString()}/{name}" };
        }

        public async Task<FileDownloadResult> DownloadFromGoogleDrive(int dataId, string backupPath, string partType, int clinicId)
        {
            // alt=media returns the file content instead of its metadata. ResponseHeadersRead
            // streams the body rather than buffering it.
            var response = await Client().GetAsync(FileUrl(backupPath) + "?alt=media", HttpCompletionOption.ResponseHeadersRead);
            if (!response.IsSuccessStatusCode)
                return null;
            return new FileDownloadResult
            {
                Stream = await response.Content.ReadAsStreamAsync(),
                ContentType = response.Content.Headers.ContentType?.ToString() ?? "application/octet-stream",
                FileDownloadName = Path.GetFileName(backupPath)
            };
        }

        public async Task<bool> DeleteFile(int dataId, string backupPath, string partType, int clinicId)
        {
            var response = await Client().DeleteAsync(FileUrl(backupPath));
            // A file that is already gone (404) still counts as deleted.
            return response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.NotFound;
        }

        public async Task<string> GetURLByFileID(PatientFileViewModel file, HttpRequest request, string partType, int clinicId)
        {
            var response = await Client().GetAsync(FileUrl(file.BackupPath) + "?fields=webViewLink");
            // The link is Drive's web view page, not a direct download URL; a failed request gives
            // null.
            return response.IsSuccessStatusCode ? (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("webViewLink").GetString() : null;
        }
    }
}
