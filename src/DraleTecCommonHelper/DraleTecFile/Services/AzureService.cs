/*
 * Stores files as blobs in one Azure container named in configuration, reached through a
 * connection string. Every call creates a fresh service and container client. Blob names follow
 * the same partType/clinic/dataId/BackupPath layout as the other providers. An upload returns the
 * blob URI and BackupPath; download and delete turn request failures into null or false; links are
 * read-only SAS URLs.
 */
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Sas;
using DraleTecCommonHelper.DraleTecFile.Models;
using HealthyPlusCore.Models.PatientSection;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace DraleTecCommonHelper.DraleTecFile.Services
{
    public interface IAzureService
    {
        Task<FileData> UploadToAzure(DTOUploadFile file, string partType, int clinicId);
        Task<FileDownloadResult> DownloadFromAzure(int dataId, string backupPath, string partType, int clinicId);
        Task<bool> DeleteFile(int dataId, string backupPath, string partType, int clinicId);
        Task<string> GetURLByFileID(PatientFileViewModel file, HttpRequest request, string partType, int clinicId);
    }

    public class AzureService(IConfiguration configuration) : IAzureService
    {
        /// <summary>
        /// A new BlobServiceClient is built on every call from the configured connection string.
        /// </summary>
        private BlobContainerClient Container() =>
            new BlobServiceClient(configuration["Azure:ConnectionString"]).GetBlobContainerClient(configuration["Azure:Container"]);

        private BlobClient Blob(int dataId, string backupPath, string partType, int clinicId) =>
            Container().GetBlobClient(StorageFile.Key(dataId, backupPath, partType, clinicId));

        public async Task<FileData> UploadToAzure(DTOUploadFile file, string partType, int clinicId)
        {
            var container = Container();
            // Creates the container on the first upload; later calls find it already there.
            await container.CreateIfNotExistsAsync();
            // A fresh GUID folder per upload keeps files with the same name from overwriting each
            // other.
            var backupPath = StorageFile.NewBackupPath(file.OriginalFileName);
            var blob = container.GetBlobClient(StorageFile.Key(file.DataId, backupPath, partType, clinicId));
            await blob.UploadAsync(file.FileStream, new BlobHttpHeaders { ContentType = StorageFile.ContentType(file.OriginalFileName) });
            // Path is the blob's full URI without a SAS token, so reading it still needs
            // credentials.
            return new FileData { Path = blob.Uri.ToString(), BackupPath = backupPath };
        }

        public async Task<FileDownloadResult> DownloadFromAzure(int dataId, string backupPath, string partType, int clinicId)
        {
            try
            {
                var content = (await Blob(dataId, backupPath, partType, clinicId).DownloadStreamingAsync()).Value;
                // The stream comes from the live download, so the caller must dispose it.
                return new FileDownloadResult { Stream = content.Content, ContentType = content.Details.ContentType, FileDownloadName = Path.GetFileName(backupPath) };
            }
            catch (RequestFailedException)
            {
                // A missing blob or any other storage failure gives null.
                return null;
            }
        }

        public async Task<bool> DeleteFile(int dataId, string backupPath, string partType, int clinicId)
        {
            try
            {
                // DeleteIfExistsAsync returns normally when the blob is already gone, so that case
                // still reports true.
                await Blob(dataId, backupPath, partType, clinicId).DeleteIfExistsAsync();
                return true;
            }
            catch (RequestFailedException)
            {
                return false;
            }
        }

        public Task<string> GetURLByFileID(PatientFileViewModel file, HttpRequest request, string partType, int clinicId)
        {
            // The blob is keyed by file.PatientId, so it matches only uploads whose DataId was
            // that patient id.
            var blob = Blob(file.PatientId, file.BackupPath, partType, clinicId);
            // The SDK can sign a SAS URI only when the connection string carries the account key.
            // The URI grants read access for one hour.
            return Task.FromResult(blob.GenerateSasUri(BlobSasPermissions.Read, DateTimeOffset.UtcNow.AddHours(1)).ToString());
        }
    }
}
