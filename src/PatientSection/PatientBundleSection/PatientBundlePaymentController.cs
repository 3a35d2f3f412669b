/*
 * Serves payments on patient bundles over HTTP, with two lookups added to the base actions. One
 * lookup is by patient bundle id and the other by bundle package id. Each passes the caller's
 * clinic and user ids to the payment service and turns a null result into 400.
 */
using ClinicModel.PatientSection.PatientBundleSection;
using ClinicServer.Middlewares;
using ClinicService.PatientSection.PatientBundleSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.PatientSection.PatientBundleSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.PatientSection.PatientBundleSection
{
    public class PatientBundlePaymentController : ApiBaseBusinessController<PatientBundlePayment, PatientBundlePaymentViewModel, IPatientBundlePaymentService>
    {
        public PatientBundlePaymentController(IPatientBundlePaymentService service)
        {
            ser = service;
        }

        [HttpGet]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.Report)]
        public async Task<IActionResult> GetByPatientBundelId(int id)
        {
            // The route id is treated as a patient bundle id, and the result is that bundle's
            // payments.
            var result = await ser.GetByPatientBundelId(id, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            return Ok(result);
        }

        /// <summary>
        /// This action uses the same route template as GetByPatientBundelId, but the service treats
        /// its id as a bundle package id. A null result becomes 400.
        /// </summary>
        [HttpGet]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.Report)]
        public async Task<IActionResult> GetByPatientBundelPackageId(int id)
        {
            var result = await ser.GetByPatientBundelPackageId(id, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            return Ok(result);
        }
    }
}
