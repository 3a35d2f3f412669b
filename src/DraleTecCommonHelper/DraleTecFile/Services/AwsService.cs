/*
 * Stores files in S3-compatible storage configured under the Aws section. Each call builds its own
 * client from that configuration. An upload's object key is formed by StorageFile.Key from the
 * data id, a fresh BackupPath, the partType and the clinic id. A caller must keep the returned
 * BackupPath along with those three values to download, delete or link the file later. Download
 * and delete turn S3 errors into null or false; the link is a presigned URL.
 */
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using DraleTecCommonHelper.DraleTecFile.Models;
using HealthyPlusCore.Models.PatientSection;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace DraleTecCommonHelper.DraleTecFile.Services
{
    public interface IAwsService
    {
        Task<FileData> AWSUploadFile(DTOUploadFile file, string partType, int clinicId);
        Task<FileDownloadResult> DownloadAWSFile(int dataId, string backupPath, string partType, int clinicId);
        Task<bool> DeleteAWSFile(int dataId, string backupPath, string partType, int clinicId);
        Task<string> GetURLByFileID(PatientFileViewModel file, HttpRequest request, string partType, int clinicId);
    }

    public class AwsService(IConfiguration configuration) : IAwsService
    {
        /// <summary>
        /// The bucket name is read from configuration on every access.
        /// </summary>
        private string Bucket => configuration["Aws:Bucket"];

        /// <summary>
        /// ForcePathStyle puts the bucket in the URL path instead of the host name. WHEN_REQUIRED
        /// computes and checks checksums only for operations that demand them.
        /// </summary>
        private AmazonS3Client Client() => new(new BasicAWSCredentials(configuration["Aws:AccessKey"], configuration["Aws:SecretKey"]), new AmazonS3Config
        {
            ServiceURL = configuration["Aws:ServiceUrl"],
            AuthenticationRegion = configuration["Aws:Region"],
            ForcePathStyle = true,
            RequestChecksumCalculation = RequestChecksumCalculation.WHEN_REQUIRED,
            ResponseChecksumValidation = ResponseChecksumValidation.WHEN_REQUIRED
        });

        public async Task<FileData> AWSUploadFile(DTOUploadFile file, string partType, int clinicId)
        {
            var backupPath = StorageFile.NewBackupPath(file.OriginalFileName);
            // Example: DataId 12, partType "Patient", clinic 4 and "scan.pdf" give
            // "Patient/4/12/<32 hex digits>/scan.pdf".
            var key = StorageFile.Key(file.DataId, backupPath, partType, clinicId);
            using var client = Client();
            // AutoCloseStream false leaves the caller's stream open after the upload.
            // UseChunkEncoding false sends the body as one plain payload.
            await client.PutObjectAsync(new PutObjectRequest
            {
                BucketName = Bucket,
                Key = key,
                InputStream = file.FileStream,
                AutoCloseStream = false,
                UseChunkEncoding = false,
                ContentType = StorageFile.ContentType(file.OriginalFileName)
            });
            // Path is "bucket/key", not a URL; the BackupPath is what later calls need.
            return new FileData { Path = $"{Bucket}/{key}", BackupPath = backupPath };
        }

        public async Task<FileDownloadResult> DownloadAWSFile(int dataId, string backupPath, string partType, int clinicId)
        {
            try
            {
                var response = await Client().GetObjectAsync(Bucket, StorageFile.Key(dataId, backupPath, partType, clinicId));
                // The stream reads directly from the S3 response, so the caller must dispose it.
                return new FileDownloadResult { Stream = response.ResponseStream, ContentType = response.Headers.ContentType, FileDownloadName = Path.GetFileName(backupPath) };
            }
            catch (AmazonS3Exception)
            {
                // Only S3 service errors, such as a missing key, become null; any other exception
                // still propagates.
                return null;
            }
        }

        public async Task<bool> DeleteAWSFile(int dataId, string backupPath, string partType, int clinicId)
        {
            try
            {
                using var client = Client();
                await client.DeleteObjectAsync(Bucket, StorageFile.Key(dataId, backupPath, partType, clinicId));
                return true;
            }
            catch (AmazonS3Exception)
            {
                // An S3 error reports false instead of throwing.
                return false;
            }
        }

        public async Task<string> GetURLByFileID(PatientFileViewModel file, HttpRequest request, string partType, int clinicId)
        {
            using var client = Client();
            // The URL is signed for one hour. Its protocol follows the scheme of the configured
            // ServiceUrl.
            return await client.GetPreSignedURLAsync(new GetPreSignedUrlRequest
            {
                BucketName = Bucket,
                Key = StorageFile.Key(file.PatientId, file.BackupPath, partType, clinicId),
                Expires = DateTime.UtcNow.AddHours(1),
                Protocol = configuration["Aws:ServiceUrl"].StartsWith("https") ? Protocol.HTTPS : Protocol.HTTP
            });
        }
    }
}
