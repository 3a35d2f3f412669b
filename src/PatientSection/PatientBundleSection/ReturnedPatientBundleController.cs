/*
 * Serves returned patient bundles over HTTP and adds a settlement preview for a bundle to the base
 * actions.
 */
using ClinicModel.PatientSection.PatientBundleSection;
using ClinicServer.Middlewares;
using ClinicService.PatientSection.PatientBundleSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.PatientSection.PatientBundleSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.PatientSection.PatientBundleSection
{
    public class ReturnedPatientBundleController : ApiBaseBusinessController<ReturnedPatientBundle, ReturnedPatientBundleViewModel, IReturnedPatientBundleService>
    {
        public ReturnedPatientBundleController(IReturnedPatientBundleService service)
        {
            ser = service;
        }

        [HttpGet]
        [Route("{patientBundleId}")]
        [Authorization(PermissionTypeEnum.Report)]
        public async Task<IActionResult> GetSettlementPreview(int patientBundleId)
        {
            // Only ClinicId is passed, so the preview is not scoped by user. A null result gives
            // 404 rather than the 400 used elsewhere.
            var result = await ser.GetSettlementPreview(patientBundleId, ClinicId);
            return result == null ? NotFound() : Ok(result);
        }
    }
}
