/*
 * Exposes HTTP actions for doctor records: import from an uploaded Excel workbook, search, setting
 * and changing login credentials, a patient-number display toggle, deleting the doctor's user,
 * term lookup and credential export. Each action passes its input, together with ClinicId and
 * ClinicUserId from the base controller, to the doctor service held in ser. A null or false
 * service result becomes a 400. The upload action is the only one that does its own work before
 * calling the service. It stores the file through the file helper, turns each row of the first
 * sheet into a view model, and sends the whole list to InsertList in one call.
 */
using ClinicModel.MedicalStaffSection;
using ClinicServer.Middlewares;
using ClinicService.MedicalStaffSection;
using ExcelDataReader;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models;
using HealthyPlusModel.MedicalStaffSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.MedicalStaffSection
{
    public class DoctorController : ApiBaseBusinessController<Doctor, DoctorViewModel, IDoctorService>
    {
        /// <summary>
        /// Used both to store the uploaded workbook and to build the download response for the
        /// credential export.
        /// </summary>
        private readonly IFileHelper fileHelper;

        public DoctorController(IDoctorService service, IFileHelper fileHelper) : base()
        {
            // Every action calls through ser, so the service must be assigned here before any
            // request is handled.
            this.ser = service;
            this.fileHelper = fileHelper;
        }
        [Produces("application/json")]
        [HttpPost]
        [DisableRequestSizeLimit]
        [Authorization(PermissionTypeEnum.InsertFromExcel)]
        public async Task<IActionResult> UploadDoctorFile()
        {
            // Covers upload, parsing and insert alike: a FormatException from int.Parse, an
            // IndexOutOfRangeException from a row with fewer than 13 columns, or a service failure
            // all end in the same catch.
            try
            {
                // All form files of the request are handed over with "Doctor" as the first
                // argument. A null path ends in a 400 with no body.
                string filePath = await fileHelper.UploadFile("Doctor", Request.Form.Files);
                if (filePath != null)
                {
                    List<DoctorViewModel> list = new List<DoctorViewModel>();
                    // ExcelDataReader needs the code-page encodings registered before it can read
                    // legacy .xls workbooks on .NET Core.
                    System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
                    using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        // CreateReader detects from the stream whether the workbook is the binary
                        // .xls or the OpenXml .xlsx format.
                        using (var reader = ExcelDataReader.ExcelReaderFactory.CreateReader(stream))
                        {
                            // With UseHeaderRow, the first row only supplies column names and is
                            // not imported. Cells are still read by position, so the sheet must
                            // keep this column order: 0 name, 1 mobile, 2 gender id, 3 email, 4
                            // telephone, 5 birthday, 6 degree, 7 notes, 8 country, 9 state, 10
                            // town, 11 township, 12 address.
                            var dataSet = reader.AsDataSet(new ExcelDataReader.ExcelDataSetConfiguration()
                            {
                                ConfigureDataTable = (_) => new ExcelDataReader.ExcelDataTableConfiguration() { UseHeaderRow = true }
                            });
                            // Only the first sheet is read. A workbook with no sheets makes
                            // Tables[0] throw, which ends in a 400.
                            foreach (System.Data.DataRow dataRow in dataSet.Tables[0].Rows)
                            {
                                // A row whose cells are all empty still adds a doctor with no
                                // fields set.
                                DoctorViewModel doctor = new DoctorViewModel();
                                // Empty cells come back as DBNull, whose ToString is an empty
                                // string, so the IsNullOrEmpty checks leave those properties
                                // unset.
                                string name = dataRow.ItemArray[0]?.ToString();
                                if(!string.IsNullOrEmpty(name))
                                    doctor.Name = name;
                                string mobile = dataRow.ItemArray[1]?.ToString();
                                if (!string.IsNullOrEmpty(mobile))
                                    doctor.Mobile = mobile == "-" ? "-" :"+20" + mobile;
                                string genderId = dataRow.ItemArray[2]?.ToString();
                                if (!string.IsNullOrEmpty(genderId))
                                    doctor.GenderId = int.Parse(genderId);
                                string email = dataRow.ItemArray[3]?.ToString();
                                if (!string.IsNullOrEmpty(email))
                                    doctor.Email = email;
                                string telephone = dataRow.ItemArray[4]?.ToString();
                                if (!string.IsNullOrEmpty(telephone))
                                    doctor.Telephone = "+20" + telephone;
                                string birthday = dataRow.ItemArray[5]?.ToString();
                                if (!string.IsNullOrEmpty(birthday))
                                {
                                    DateTime dateValue;
                                    // A birthday that cannot be parsed under the current culture
                                    // is silently left unset rather than failing the row.
                                    if (DateTime.TryParse(birthday, out dateValue))
                                    {
                                        doctor.Birthdate = dateValue;
                                    }
                                   
                                }
                                string degree = dataRow.ItemArray[6]?.ToString();
                                if (!string.IsNullOrEmpty(degree))
                                    doctor.Degree = degree;
                                string notes = dataRow.ItemArray[7]?.ToString();
                                if (!string.IsNullOrEmpty(notes))
                                    doctor.Notes = notes;
                                string countryId = dataRow.ItemArray[8]?.ToString();
                                // The country, state, town and township ids are parsed
                                // independently. Nothing here checks that they belong together.
                                if (!string.IsNullOrEmpty(countryId))
                                    doctor.CountryId = int.Parse(countryId);
                                string stateId = dataRow.ItemArray[9]?.ToString();
                                if (!string.IsNullOrEmpty(stateId))
                                    doctor.StateId = int.Parse(stateId);
                                string townId = dataRow.ItemArray[10]?.ToString();
                                if (!string.IsNullOrEmpty(townId))
                                    doctor.TownId = int.Parse(townId);
                                string townshipId = dataRow.ItemArray[11]?.ToString();
                                if (!string.IsNullOrEmpty(townshipId))
                                    doctor.TownshipId = int.Parse(townshipId);
                                string address = dataRow.ItemArray[12]?.ToString();
                                if (!string.IsNullOrEmpty(address))
                                    doctor.Address = address;
                                list.Add(doctor);
                            }
                        }
                    }
                    // The insert runs only after every row has parsed, so a parse error on any row
                    // inserts nothing. Whatever InsertList returns is sent as the 200 body.
                    var result = await ser.InsertList(list, ClinicId, ClinicUserId);
                    return Ok(result);
                }
                else
                {
                    return BadRequest();
                }
            }
            catch (Exception e)
            {
                // The exception message is the 400 body.
                return BadRequest(e.Message);

            }
        }
        [HttpPost]
        [Authorization(PermissionTypeEnum.Select)]
        public async Task<IActionResult> Search(DoctorSearchModel model)
        {
            // A null search result is turned into a 400 with no body.
            var viewModel = await ser.Search(model, ClinicId, ClinicUserId);
            if (viewModel == null)
                return BadRequest();
            return Ok(viewModel);
        }
        [HttpPost]
        [Authorization(PermissionTypeEnum.SetLoginInformation)]
        public async Task<IActionResult> SetLoginCreditional(SetDoctorLoginCreditional model)
        {
            // A false result gives a 400 with no body. A true result gives an empty 200.
            var result = await ser.SetLoginCreditional(model, ClinicId, ClinicUserId);
            if (result == false)
                return BadRequest();
            return Ok();
        }

        /// <summary>
        /// The toggle changes state through a GET request, with the doctor id taken from the route.
        /// </summary>
        [HttpGet]
        [Route("{doctorId}")]
        [Authorization(PermissionTypeEnum.ToggelDoctorToShowPatientNumber)]
        public async Task<IActionResult> ToggelDoctorToShowPatientNumber(int doctorId)
        {
            var result= await ser.ToggelDoctorToShowPatientNumber(doctorId, ClinicId, ClinicUserId);
            if (result == false)
                return BadRequest();
            return Ok();
        }
        [HttpPost]
        [Authorization(PermissionTypeEnum.ChangePassword)]
        public async Task<IActionResult> ChangePassword(ChangeDoctorLoginCreditional model)
        {
            var result = await ser.ChangePassword(model, ClinicId, ClinicUserId);
            if (result == false)
                return BadRequest();
            return Ok();
        }
        /// <summary>
        /// The doctor's user is removed through a GET request with the id in the route. False from
        /// the service gives a 400.
        /// </summary>
        [HttpGet]
        [Route("{doctorId}")]
        [Authorization(PermissionTypeEnum.DeleteDoctorUser)]
        public async Task<IActionResult> DeleteDoctorUser(int doctorId)
        {
            var result = await ser.DeleteDoctorUser(doctorId, ClinicId, ClinicUserId);
            if (result == false)
                return BadRequest();
            return Ok();
        }
        /// <summary>
        /// Carries no Authorization attribute, unlike the other actions in this controller.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> SearchByTerm(string term, string includeIds)
        {
            var result = await ser.SearchByTerm(term, includeIds, ClinicId, ClinicUserId);

            // A null result becomes a 200 with an empty JSON array instead of a 400, unlike
            // NurseController.SearchByTerm.
            if (result is null)
                return Ok(Array.Empty<object>());
            return Ok(result);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.ExportDoctorsLoginCredentials)]
        public async Task<IActionResult> ExportDoctorsLoginCredentials(DoctorSearchModel model)
        {
            // The language argument is always "ar". The IActionResult that DownloadFileURL returns
            // for the result is sent as the response.
            var result = await ser.ExportDoctorsLoginCredentials(model, ClinicId, ClinicUserId,"ar");
            if (result is null)
                return BadRequest();
            return await fileHelper.DownloadFileURL(result);
        }
    }
}
