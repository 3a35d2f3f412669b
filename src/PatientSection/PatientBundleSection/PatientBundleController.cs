/*
 * Exposes HTTP endpoints for patient bundles on top of the generic business controller. Each
 * action passes the request data, with the caller's ClinicId and ClinicUserId, to
 * IPatientBundleService. A null result becomes 400 Bad Request. The export endpoint hands the
 * service result to IFileHelper, which builds the download response.
 */
using ClinicModel.PatientSection.PatientBundleSection;
using ClinicServer.Middlewares;
using ClinicService.PatientSection.PatientBundleSection;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models.PatientSection.PatientBundleSection;
using HealthyPlusModel.PatientSection.PatientBundleSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.PatientSection.PatientBundleSection
{
    public class PatientBundleController : ApiBaseBusinessController<PatientBundle, PatientBundleViewModel, IPatientBundleService>
    {
        /// <summary>
        /// Used only by ExportPatientBundleReport, to turn the service's export result into a file
        /// download.
        /// </summary>
        private readonly IFileHelper fileHelper;

        public PatientBundleController(IPatientBundleService service, IFileHelper fileHelper)
        {
            this.fileHelper = fileHelper;
            // Stores the service in the base class's ser field, which every action here calls.
            ser = service;
        }

        [HttpPost, Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> Search(PatientBundleSearchModel model)
        {

            var res = await ser.Search(model, ClinicId, ClinicUserId);
            if (res is null)
            {
                return BadRequest();
            }

            return Ok(res);
        }

        [HttpPost, Authorization(PermissionTypeEnum.Export)]
        public async Task<IActionResult> ExportPatientBundleReport(PatientBundleSearchModel model)
        {
            // A fixed "ar" string is passed as the service's fourth argument. A null result means
            // the export could not be produced.
            var res = await ser.ExportPatientBundleReport(model, ClinicId, ClinicUserId, "ar");
            if (res is null)
            {
                return BadRequest();
            }

            return await fileHelper.DownloadFileURL(res);
        }

        [HttpPost, Authorization(PermissionTypeEnum.SetExpiredBundles)]
        public async Task<IActionResult> SetExpiredBundles()
        {
            // Scoped by ClinicId only. Returns 200 with no body once the call completes, since
            // there is no result to check.
            await ser.SetExpiredBundles(ClinicId);

            return Ok();
        }

        [HttpGet, Route("{patientBundleId}"), Authorization(PermissionTypeEnum.Edit, PermissionTypeEnum.CreditNote)]
        public async Task<IActionResult> FixPaymentAllocation(int patientBundleId)
        {
            var res = await ser.FixPaymentAllocation(patientBundleId, ClinicId, ClinicUserId);

            if (res is null)
            {
                return BadRequest();
            }

            return Ok(res);
        }
    }
}
