/*
 * Exposes ten summary queries over operation records, patient money, packages, bundles and
 * expenses. Each is a POST action that passes the same OperationRecordSummerySearchModel to the
 * summary service along with the inherited ClinicId and ClinicUserId. Every action is tagged with
 * the Search permission type and follows one pattern: a null result becomes a 400 with no body,
 * and anything else is returned through Ok. No action catches exceptions, so a service failure
 * leaves the controller instead of becoming a problem response.
 */
using ClinicModel.OperationRecordSection;
using ClinicServer.Middlewares;
using ClinicService.OperationRecordSection;
using ClinicService.OperationSection;
using Microsoft.AspNetCore.Mvc;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models;
using HealthyPlusModel.OperationRecordSection;

namespace ClinicServer.Controllers.OperationRecordSection
{
    public class OperationRecordSummeryController : ApiBaseController
    {
        /// <summary>
        /// This service is the only dependency, since none of the actions here produce files and no
        /// file helper is injected.
        /// </summary>
        private IOperationRecordSummeryService service;

        public OperationRecordSummeryController(IOperationRecordSummeryService service)
        {
            this.service = service;
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Search)]
        public async Task<IActionResult> PatientMoneyTransactionSummery(OperationRecordSummerySearchModel model)
        {
            var result = await service.PatientMoneyTransactionSummery(model, ClinicId, ClinicUserId);

            // Null is the only failure signal, so a non-null result from the service, even an
            // empty one, returns 200.
            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Search)]
        public async Task<IActionResult> PatientMoneyPackageSummery(OperationRecordSummerySearchModel model)
        {
            var result = await service.PatientMoneyPackageSummery(model, ClinicId, ClinicUserId);

            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        /// <summary>
        /// The two Returned actions differ from their non-returned counterparts only in which
        /// service method they call.
        /// </summary>
        [HttpPost]
        [Authorization(PermissionTypeEnum.Search)]
        public async Task<IActionResult> ReturnedPatientMoneyPackageSummery(OperationRecordSummerySearchModel model)
        {
            var result = await service.ReturnedPatientMoneyPackageSummery(model, ClinicId, ClinicUserId);

            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Search)]
        public async Task<IActionResult> ReturnedPatientBundleSummery(OperationRecordSummerySearchModel model)
        {
            var result = await service.ReturnedPatientBundleSummery(model, ClinicId, ClinicUserId);

            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Search)]
        public async Task<IActionResult> PatientBundlePaymentSummery(OperationRecordSummerySearchModel model)
        {
            var result = await service.PatientBundlePaymentSummery(model, ClinicId, ClinicUserId);

            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Search)]
        public async Task<IActionResult> PatientBundleConsumingSummery(OperationRecordSummerySearchModel model)
        {
            var result = await service.PatientBundleConsumingSummery(model, ClinicId, ClinicUserId);

            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        /// <summary>
        /// Follows the same null-to-400 mapping as the money summaries, and the response shape
        /// comes entirely from the service method.
        /// </summary>
        [HttpPost]
        [Authorization(PermissionTypeEnum.Search)]
        public async Task<IActionResult> OperationRecordsWithNoPayment(OperationRecordSummerySearchModel model)
        {
            var result = await service.OperationRecordsWithNoPayment(model, ClinicId, ClinicUserId);

            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Search)]
        public async Task<IActionResult> ExpensesSummery(OperationRecordSummerySearchModel model)
        {
            var result = await service.ExpensesSummery(model, ClinicId, ClinicUserId);

            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        /// <summary>
        /// Statistics here is a summary service method, separate from the Search action of the
        /// statistics controller, but it takes the clinic and user context the same way.
        /// </summary>
        [HttpPost]
        [Authorization(PermissionTypeEnum.Search)]
        public async Task<IActionResult> Statistics(OperationRecordSummerySearchModel model)
        {
            var result = await service.Statistics(model, ClinicId, ClinicUserId);

            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        /// <summary>
        /// SimpleSummery is the last of the ten and follows the same pattern as the others.
        /// </summary>
        [HttpPost]
        [Authorization(PermissionTypeEnum.Search)]
        public async Task<IActionResult> SimpleSummery(OperationRecordSummerySearchModel model)
        {
            var result = await service.SimpleSummery(model, ClinicId, ClinicUserId);

            if (result == null)
                return BadRequest();
            return Ok(result);
        }
    }
}
