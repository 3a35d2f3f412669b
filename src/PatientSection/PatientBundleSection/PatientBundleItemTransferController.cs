/*
 * Serves transfers of patient bundle items over HTTP. It adds a lookup by bundle and item and a
 * search to the base actions. Both pass the caller's clinic and user ids to the transfer service
 * and turn a null result into 400.
 */
using ClinicModel.PatientSection.PatientBundleSection;
using ClinicServer.Middlewares;
using ClinicService.PatientSection.PatientBundleSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.PatientSection.PatientBundleSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.PatientSection.PatientBundleSection
{
    public class PatientBundleItemTransferController : ApiBaseBusinessController<PatientBundleItemTransfer, PatientBundleItemTransferViewModel, IPatientBundleItemTransferService>
    {
        public PatientBundleItemTransferController(IPatientBundleItemTransferService service)
        {
            ser = service;
        }

        [HttpGet]
        [Route("{patientBundelId}/{bundleItemId}")]
        [Authorization(PermissionTypeEnum.Report)]
        public async Task<IActionResult> GetByPatientBundelId(int patientBundelId, int bundleItemId)
        {
            // The service is asked for the transfers of one item within one patient bundle. A null
            // result becomes 400.
            var result = await ser.GetByPatientBundelItemId(patientBundelId, bundleItemId, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            return Ok(result);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> Search(PatientBundleItemTransferSearchModel model)
        {
            // A null search result becomes 400; otherwise the result goes back unchanged with 200.
            var searchResult = await ser.Search(model, ClinicId, ClinicUserId);
            if (searchResult == null)
            {
                return BadRequest();
            }
            return Ok(searchResult);
        }
    }
}
