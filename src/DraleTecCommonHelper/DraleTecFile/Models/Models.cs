/*
 * Data carriers for the storage providers. DTOUploadFile is what an upload takes, FileData is the
 * Path and BackupPath it returns, and FileDownloadResult is a download's stream, content type and
 * file name.
 */
namespace DraleTecCommonHelper.DraleTecFile.Models
{
    public class DTOUploadFile
    {
        public int DataId { get; set; }
        public Stream FileStream { get; set; }
        public string OriginalFileName { get; set; }
    }
    public class FileData
    {
        public string Path { get; set; }
        public string BackupPath { get; set; }
    }
    public class FileDownloadResult
    {
        public Stream Stream { get; set; }
        public string ContentType { get; set; }
        public string FileDownloadName { get; set; }
    }
}
