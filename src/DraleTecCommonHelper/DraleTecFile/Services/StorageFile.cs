using Microsoft.AspNetCore.StaticFiles;

namespace DraleTecCommonHelper.DraleTecFile.Services
{
    /// <summary>
    /// Names shared by the storage providers: a stored file is kept under partType/clinic/dataId, and
    /// its BackupPath (a fresh folder and the original name) keeps the name for downloads.
    /// </summary>
    internal static class StorageFile
    {
        public static string NewBackupPath(string originalFileName) => $"{Guid.NewGuid():N}/{Path.GetFileName(originalFileName)}";

        public static string Key(int dataId, string backupPath, string partType, int clinicId) => $"{partType}/{clinicId}/{dataId}/{backupPath}";

        public static string ContentType(string fileName) =>
            new FileExtensionContentTypeProvider().TryGetContentType(fileName, out var contentType) ? contentType : "application/octet-stream";
    }
}
