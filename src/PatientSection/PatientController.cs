/*
 * Serves the clinic's patient endpoints, mostly by passing a request model plus ClinicId and
 * ClinicUserId to the injected patient service and turning a null or false result into a 400.
 * UploadPatientFile stores an uploaded spreadsheet through the file helper, then reopens the
 * stored copy. It maps each row of its first sheet into a view model and inserts the whole list in
 * one service call. PatientsSummeryReport fetches a summary page sized to hold everything and
 * writes it as an HTML table served with an Excel content type. The private reflection helpers at
 * the end read that result's rows and fields by trying several property names in turn.
 */
using ClinicModel.PatientSection;
using ClinicServer.Middlewares;
using ClinicService.PatientSection;
using ExcelDataReader;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.PatientSection;
using HealthyPlusModel.PatientSection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace ClinicServer.Controllers.PatientSection;

public class PatientController : ApiBaseBusinessController<Patient, PatientViewModel, IPatientService>
{
    private readonly IFileHelper fileHelper;
    /// <summary>
    /// Assigns the service to ser, which every action calls, and keeps the file helper for the
    /// upload and export actions.
    /// </summary>
    public PatientController(IPatientService service, IFileHelper fileHelper)
    {
        ser = service;
        this.fileHelper = fileHelper;
    }
    [Produces("application/json")]
    [HttpPost]
    [DisableRequestSizeLimit]
    [Authorization(PermissionTypeEnum.PatientAdd)]

    public async Task<IActionResult> UploadPatientFile()
    {
        try
        {
            var formCollection = await Request.ReadFormAsync(); //get form model from the post request
            // Only the form entry keyed "File" is read; any other posted files are ignored.
            var file = formCollection.Files["File"];
            if (file == null || file.Length == 0)
            {
                return BadRequest("No file uploaded.");
            }

            
            var allowedExtensions = new[] { ".xls", ".xlsx" };
            // Lower-casing lets ".XLSX" pass; a name with no extension yields an empty string and
            // is rejected.
            var extension = Path.GetExtension(file.FileName).ToLower();
            if (!allowedExtensions.Contains(extension))
            {
                return BadRequest("Invalid file type.");
            }

            // The single file is wrapped in a collection for UploadFile, whose result is then
            // opened as a file path; a null result falls through to the bare 400 below.
            var inFormCollect = new FormFileCollection() { file };
            var uploadRes = await fileHelper.UploadFile("Patient", inFormCollect);
            if (uploadRes is not null)
            {
                List<PatientViewModel> patients = new List<PatientViewModel>();
                // Registering the code-page provider lets ExcelDataReader decode older .xls files
                // that use legacy encodings.
                System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
                using (var stream = new FileStream(uploadRes, FileMode.Open, FileAccess.Read))
                {

                    // The reader picks the binary or OpenXML format from the stream content, not
                    // from the extension checked above.
                    using (var reader = ExcelReaderFactory.CreateReader(stream))
                    {
                        // With UseHeaderRow the first sheet row becomes column names, so it is not
                        // imported as a patient and Note and Birthdate can be found by header
                        // text.
                        var dataSet = reader.AsDataSet(new ExcelDataSetConfiguration
                        {
                            ConfigureDataTable = (_) => new ExcelDataTableConfiguration
                            {
                                UseHeaderRow = true // The first row contains column names
                            }
                        });

                        // Access data

                        foreach (DataRow row in dataSet.Tables[0].Rows)
                        {

                            PatientViewModel p = new PatientViewModel();
                            // Columns 0 to 3 are read by position whatever their headers say; a
                            // sheet with fewer than four columns throws here, and the catch below
                            // returns that message as a 400.
                            var fullNameValue = row.ItemArray[0]?.ToString();

                            // A blank name becomes "Unknown", and the same full name fills
                            // FirstName, FourthName and SearchName.
                            p.FullName = !string.IsNullOrEmpty(fullNameValue) ? fullNameValue : "Unknown";
                            p.FirstName = p.FullName;
                            p.FourthName = p.FullName;
                            p.SearchName = p.FullName;

                            var mobileValue = row.ItemArray[1]?.ToString();
                            // For example "1001234567" becomes "+201001234567", "-" is kept as is,
                            // and an empty cell leaves Mobile null.
                            p.Mobile = !string.IsNullOrEmpty(mobileValue) ? (mobileValue == "-" ? "-" : "+20" + mobileValue) : null;

                            var genderValue = row.ItemArray[2]?.ToString();
                            // For example "2" gives GenderId 2, while a blank or non-numeric value
                            // such as "Male" falls back to 1.
                            p.GenderId = !string.IsNullOrEmpty(genderValue) && int.TryParse(genderValue, out var genderId) ? genderId : 1;

                            var emailValue = row.ItemArray[3]?.ToString();
                            p.Email = !string.IsNullOrEmpty(emailValue) ? emailValue : null;

                            // Columns 4 and 5 are optional and are checked against the row length.
                            // Unlike Mobile, a "-" here is still prefixed with "+20".
                            var mobile2Value = row.ItemArray.Length > 4 ? row.ItemArray[4]?.ToString() : null;
                            p.Mobile2 = !string.IsNullOrEmpty(mobile2Value) ? "+20" + mobile2Value : null;
                            if (row.ItemArray.Length > 5)
                            {
                                var addressValue = row.ItemArray[5]?.ToString();
                                p.Address = !string.IsNullOrEmpty(addressValue) ? addressValue : null;

                            }

                            // Extract Note from the Excel and assign it to the model
                            p.Note = row.Table.Columns.Contains("Note") ? row["Note"]?.ToString() : null;

                            // Extract Birthdate from the Excel and assign it to the model
                            var birthdateValue = row.Table.Columns.Contains("Birthdate") ? row["Birthdate"]?.ToString() : null;
                            // A numeric cell is treated as an OLE Automation date serial. Other
                            // text goes through DateTime.TryParse using the current culture, and
                            // that includes a date cell the reader already returned as a DateTime
                            // and that was turned into a string above.
                            if (!string.IsNullOrEmpty(birthdateValue))
                            {
                                if (double.TryParse(birthdateValue, out var oaDate))
                                {
                                    // Parse OADate (double) back to DateTime
                                    p.Birthdate = DateTime.FromOADate(oaDate);
                                }
                                else if (DateTime.TryParse(birthdateValue, out var birthdateParsed))
                                {
                                    // Fallback for string formats like "MM/dd/yyyy"
                                    p.Birthdate = birthdateParsed;
                                }
                                else
                                {
                                    // Both fallbacks store the time of import, so a missing or
                                    // unreadable birthdate is not left empty.
                                    p.Birthdate = DateTime.Now;
                                }
                            }
                            else
                            {
                                p.Birthdate = DateTime.Now;
                            }

                            patients.Add(p);
                        }

                    }
                }
                // Insertion happens only after the stream and reader are disposed, with every
                // parsed row sent in one call.
                var res = await ser.InsertList(patients, ClinicId, ClinicUserId);
                return Ok(res);
            }
            return BadRequest();
        }
        catch (Exception e)
        {
            // Any exception, including a malformed spreadsheet or a failing upload, is reported as
            // a 400 carrying the exception message.
            return BadRequest(e.Message);
        }
    }
    [HttpPost]
    [Authorization(PermissionTypeEnum.PatientIndex)]
    public async Task<IActionResult> Search(PatientSearchModel model)
    {
        // The service result is returned unchanged; only null is treated as failure.
        var res = await ser.Search(model, ClinicId);
        if (res is null)
        {
            return BadRequest();
        }
        return Ok(res);
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.InactivePatient_PatientIndex)]
    public async Task<IActionResult> InactivePatient(InactivePatientSearchModel model)
    {
        var result = await ser.InactivePatient(model, ClinicId, ClinicUserId);
        // Same null-to-400 mapping as Search, using the inactive-patient criteria.
        return result is null ? BadRequest() : Ok(result);
    }
    [HttpPost]
    [Authorization(PermissionTypeEnum.InactivePatient_PatientIndex)]
    public async Task<IActionResult> ExportInactivePatientReport(InactivePatientSearchModel model)
    {
        // The service builds the export using the request language and returns a value that
        // DownloadFileURL turns into the file response.
        var result =await ser.ExportInactivePatientReport(model, ClinicId, ClinicUserId,Lang);
        if (result is null)
            return BadRequest();
        return await fileHelper.DownloadFileURL(result);

    }

    [HttpGet()]
    [Route("{patientId}")]
    public async Task<IActionResult> Summery(int patientId)
    {
        
        try
        {
            // Exceptions become a 400 problem response titled "Patient Summery Failed" instead of
            // propagating.
            var res = await ser.PatientSummary(patientId, ClinicId, ClinicUserId);
            if(res is null)
            {
                return BadRequest();
            }
            return Ok(res);
        }
        catch (Exception ex)
        {
            return Problem(ex.Message, statusCode: 400, title: "Patient Summery Failed");
        }
       
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.ReportPatientsRepeatedVisits)]
    public async Task<IActionResult> AllPatientsSummery( PatientSummarySearchModel model)
    {
        // The paging in the model is used as sent by the client, unlike the report below.
        var res = await ser.PatientSummary(model, ClinicId, ClinicUserId);
        if (res is null)
        {
            return BadRequest();
        }
        return Ok(res);
    }
    [HttpPost]
    [Authorization(PermissionTypeEnum.ReportPatientsRepeatedVisits)]
    public async Task<IActionResult> PatientsSummeryReport(PatientSummarySearchModel model)
    {
        // Forcing page 1 with 100000 records per page puts all matching patients, up to that
        // count, into one report.
        model.Page = 1;
        model.RecordPerPage = 100000;
        var res = await ser.PatientSummary(model, ClinicId, ClinicUserId);
        if (res is null)
        {
            return BadRequest();
        }

        // The summary result is unwrapped by reflection, so the loop below works whether the
        // service returns a paged wrapper or a plain list.
        IEnumerable data = GetEnumerableData(res);

        var html = new StringBuilder();
        html.Append("<html>");
        html.Append("<head>");
        html.Append("<meta charset='utf-8' />");
        html.Append("</head>");
        html.Append("<body>");
        html.Append("<table border='1'>");
        html.Append("<tr>");
        html.Append("<th>Patient Name</th>");
        html.Append("<th>Mobile</th>");
        html.Append("<th>Paid Visa</th>");
        html.Append("<th>Paid Cash</th>");
        html.Append("<th>Cost</th>");
        html.Append("<th>Money Back</th>");
        html.Append("<th>Operation Count</th>");
        html.Append("<th>SalesBill Count</th>");
        html.Append("<th>Paid Status</th>");
        html.Append("<th>Difference</th>");
        html.Append("</tr>");
        foreach (object item in data)
        {
            // The sign of the money value picks the status: -150 gives "Overdue Receivables", 0
            // gives "Paid" and 200 gives "Balance".
            decimal difference = GetDecimalValue(item, "money", "Money");
            string paidStatus =
                difference < 0 ? "Overdue Receivables" :
                difference > 0 ? "Balance" :
                "Paid";


            html.Append("<tr>");
            // Each cell tries camelCase, PascalCase and then alternative names, because property
            // lookup by name is case-sensitive. Every value is HTML-encoded before it is inserted.
            html.Append($"<td>{EscapeExcelValue(GetValue(item, "fullName", "FullName", "name", "Name"))}</td>");
            html.Append($"<td>{EscapeExcelValue(GetValue(item, "patientMobile", "PatientMobile", "mobile", "Mobile"))}</td>");
            html.Append($"<td>{EscapeExcelValue(GetValue(item, "paidVisa", "PaidVisa"))}</td>");
            html.Append($"<td>{EscapeExcelValue(GetValue(item, "paidCash", "PaidCash"))}</td>");
            html.Append($"<td>{EscapeExcelValue(GetValue(item, "finalCost", "FinalCost", "cost", "Cost"))}</td>");
            html.Append($"<td>{EscapeExcelValue(GetValue(item, "finalReturned", "FinalReturned", "moneyBack", "MoneyBack"))}</td>");
            html.Append($"<td>{EscapeExcelValue(GetValue(item, "numberOfOperationRecords", "NumberOfOperationRecords", "operationCount", "OperationCount"))}</td>");
            html.Append($"<td>{EscapeExcelValue(GetValue(item, "numberOfSalesBill", "NumberOfSalesBill", "salesBillCount", "SalesBillCount"))}</td>");
            html.Append($"<td>{EscapeExcelValue(paidStatus)}</td>");
            // The difference is a decimal rendered directly, so it needs no encoding.
            html.Append($"<td>{difference}</td>");
            html.Append("</tr>");

        }
        html.Append("</table>");
        html.Append("</body>");
        html.Append("</html>");
        var bytes = Encoding.UTF8.GetBytes(html.ToString());

        // Excel opens an HTML table saved with the .xls name and MIME type, so no spreadsheet
        // library is needed to build the report.
        return File(bytes, "application/vnd.ms-excel", "PatientsSummeryReport.xls");

    }
    [HttpGet]
    public async Task<IActionResult> SearchByTerm(string? term,string? includeIds)
    {
        // Both query values are passed to the service as raw strings and may be null.
        var res = await ser.SearchByTerm(term, includeIds, ClinicId, ClinicUserId);
        if (res is null)
            return BadRequest();
        return Ok(res);
    }
    [HttpPost]
    [Authorization(PermissionTypeEnum.PatientCreateLoginCredentials)]
    public async Task<IActionResult> SetLoginCreditional(SetPatientLoginCreditional model)
    {
        // The service reports success as a bool, and false becomes a 400 with no body.
        bool res = await ser.SetLoginCreditional(model, ClinicId, ClinicUserId);
        if(!res)
        {
            return BadRequest();
        }
        return Ok();
    }
    [HttpPost]
    [Authorization(PermissionTypeEnum.PatientChangePassword)]
    public async Task<IActionResult> ChangePassword(ChangePatientLoginCreditional model)
    {
        // Same bool-to-status mapping as SetLoginCreditional.
        bool res = await ser.ChangePassword(model, ClinicId, ClinicUserId);
        if (!res)
        {
            return BadRequest();
        }
        return Ok();
    }
    [HttpGet]
    [Route("{patientId}")]
    [Authorization(PermissionTypeEnum.PatientDeleteLoginCredentials)]
    public async Task<IActionResult> DeletePatientUser(int patientId)
    {
        // Uses GET with the patient id in the route, and a false result becomes a 400.
        bool res = await ser.DeletePatientUser(patientId, ClinicId, ClinicUserId);
        if (!res)
        {
            return BadRequest();
        }
        return Ok();
    }
    /// <summary>
    /// Prefers a public "Data" or "data" property holding a non-string sequence, then the object
    /// itself if it is enumerable. Otherwise it returns an empty array, so the report is just the
    /// header row.
    /// </summary>
    private static IEnumerable GetEnumerableData(object obj)
    {
        var dataProperty = obj.GetType().GetProperty("Data")
            ?? obj.GetType().GetProperty("data");

        if (dataProperty != null)
        {
            var value = dataProperty.GetValue(obj);
            if (value is IEnumerable enumerable && value is not string)
                return enumerable;
        }

        if (obj is IEnumerable objEnumerable && obj is not string)
            return objEnumerable;

        return Array.Empty<object>();
    }

    private static string GetValue(object item, params string[] propertyNames)
    {
        foreach (var name in propertyNames)
        {
            // GetProperty finds only public instance properties and matches the name exactly.
            var property = item.GetType().GetProperty(name);

            if (property != null)
            {
                var value = property.GetValue(item);
                // The first name that exists wins even when its value is null, which yields an
                // empty string without trying later names.
                return value?.ToString() ?? string.Empty;
            }
        }

        return string.Empty;
    }

    private static decimal GetDecimalValue(object item, params string[] propertyNames)
    {
        foreach (var name in propertyNames)
        {
            var property = item.GetType().GetProperty(name);

            if (property != null)
            {
                var value = property.GetValue(item);
                if (value == null)
                    return 0M;

                // The value is parsed from its string form using the current culture, so a
                // non-numeric value gives 0, as does a null or a missing property.
                if (decimal.TryParse(value.ToString(), out var result))
                    return result;

                return 0M;
            }
        }

        return 0M;
    }
    private static string EscapeExcelValue(string? value)
    {
        // Null becomes an empty string, and characters such as < and & are encoded so cell text
        // cannot break the table markup.
        return System.Net.WebUtility.HtmlEncode(value ?? string.Empty);
    }
}
