/*
 * Keeps files on the local disk under the app's content root, in folders named by the Folders
 * configuration section. UploadFile writes each uploaded file under a new GUID name and returns
 * the path of the first one. DownloadFileURL turns a stored path back into a file result with a
 * guessed content type. WriteReport builds an HTML table, and WriteFile stores it, or any other
 * text, under a unique name in the reports folder.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Configuration;

namespace DraleTecCommonHelper.DraleTecFile.Services
{
    public interface IFileHelper
    {
        Task<string> UploadFile(string folder, IFormFileCollection files);
        Task<IActionResult> DownloadFileURL(string path);
        Task<string> WriteFile(string fileName, string content);
        Task<string> WriteReport(string fileName, IEnumerable<string> headers, IEnumerable<IEnumerable<object>> rows);
    }

    /// <summary>
    /// Saves uploads under the upload folder and writes exports and printouts under the reports
    /// folder; reports are an HTML table saved as .xls.
    /// </summary>
    public class FileHelper(IConfiguration configuration, IWebHostEnvironment environment) : IFileHelper
    {
        private string Folder(string name, string sub = "")
        {
            // A missing Folders entry makes Path.Combine throw. An empty sub keeps the base folder
            // itself.
            var path = Path.Combine(environment.ContentRootPath, configuration[$"Folders:{name}"], sub);
            // Creates the folder chain if needed, so callers never have to prepare directories.
            Directory.CreateDirectory(path);
            return path;
        }

        public async Task<string> UploadFile(string folder, IFormFileCollection files)
        {
            string saved = null;
            foreach (var file in files)
            {
                // The original name is kept only for its extension; "photo.JPG" is saved as
                // "<guid>.JPG".
                var path = Path.Combine(Folder("Upload", folder), Guid.NewGuid() + Path.GetExtension(file.FileName));
                using var stream = File.Create(path);
                await file.CopyToAsync(stream);
                // Only the first file's path is kept; an empty collection returns null.
                saved ??= path;
            }
            return saved;
        }

        public Task<IActionResult> DownloadFileURL(string path)
        {
            // A null, empty or nonexistent path gives 404 instead of an exception.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return Task.FromResult<IActionResult>(new NotFoundResult());
            // The content type is guessed from the extension; unknown extensions fall back to a
            // generic binary type.
            if (!new FileExtensionContentTypeProvider().TryGetContentType(path, out var contentType))
                contentType = "application/octet-stream";
            // PhysicalFileResult needs an absolute path, so relative stored paths are resolved
            // here.
            return Task.FromResult<IActionResult>(new PhysicalFileResult(Path.GetFullPath(path), contentType) { FileDownloadName = Path.GetFileName(path) });
        }

        public async Task<string> WriteFile(string fileName, string content)
        {
            // "sales.xls" becomes "sales_<32 hex digits>.xls", so repeated exports never collide.
            var path = Path.Combine(Folder("Reports"), $"{Path.GetFileNameWithoutExtension(fileName)}_{Guid.NewGuid():N}{Path.GetExtension(fileName)}");
            await File.WriteAllTextAsync(path, content, Encoding.UTF8);
            return path;
        }

        public Task<string> WriteReport(string fileName, IEnumerable<string> headers, IEnumerable<IEnumerable<object>> rows)
        {
            var html = new StringBuilder("<html><head><meta charset='utf-8' /></head><body><table border='1'><tr>");
            foreach (var header in headers)
                html.Append($"<th>{WebUtility.HtmlEncode(header)}</th>");
            html.Append("</tr>");
            foreach (var row in rows)
                html.Append("<tr>").Append(string.Concat(row.Select(cell => $"<td>{WebUtility.HtmlEncode(cell?.ToString())}</td>"))).Append("</tr>");
            html.Append("</table></body></html>");
            return WriteFile(fileName, html.ToString());
        }
    }
}
