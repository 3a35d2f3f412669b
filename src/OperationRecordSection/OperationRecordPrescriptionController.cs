/*
 * Serves prescriptions attached to operation records: fetch, upsert, delete and print, with every
 * route except upsert keyed by the operation record id. Each action passes the inherited ClinicId
 * and ClinicUserId to the prescription service and maps a null or false result to 400. Printing
 * hands the returned file path to the file helper to produce the download.
 */
using ClinicServer.Middlewares;
using ClinicModel.OperationRecordSection;
using ClinicService.OperationRecordSection.Prescription;
using DraleTecCommonHelper.DraleTecFile.Services;
using Microsoft.AspNetCore.Mvc;
using HealthyPlusCore.Enums.Table;

namespace ClinicServer.Controllers.OperationRecordSection
{
    public class OperationRecordPrescriptionController : ApiBaseController
    {
        private readonly IOperationRecordPrescriptionService service;
        private readonly IFileHelper fileHelper;

        public OperationRecordPrescriptionController(IOperationRecordPrescriptionService service, IFileHelper fileHelper)
        {
            this.service = service;
            this.fileHelper = fileHelper;
        }

        /// <summary>
        /// The route segment is the operation record id, and the service looks up the prescription
        /// from it.
        /// </summary>
        [HttpGet("GetByOperationRecord/{operationRecordId}")]
        [Authorization(PermissionTypeEnum.View2)]
        public async Task<IActionResult> GetByOperationRecord(int operationRecordId)
        {
            var result = await service.GetByOperationRecordId(operationRecordId, ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        /// <summary>
        /// The whole view model comes from the request body, and the service's result is returned
        /// as the body, with null mapped to 400.
        /// </summary>
        [HttpPost("Upsert")]
        [Authorization(PermissionTypeEnum.Update, PermissionTypeEnum.Other6)]
        public async Task<IActionResult> Upsert(OperationRecordPrescriptionViewModel model)
        {
            var result = await service.Upsert(model, ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        /// <summary>
        /// Delete is also keyed by operation record id, and the service's bool result decides
        /// between 200 and 400.
        /// </summary>
        [HttpDelete("Delete/{operationRecordId}")]
        [Authorization(PermissionTypeEnum.Delete)]
        public async Task<IActionResult> Delete(int operationRecordId)
        {
            var result = await service.Delete(operationRecordId, ClinicId, ClinicUserId);
            if (!result)
                return BadRequest();
            return Ok();
        }

        [HttpGet("Print/{operationRecordId}")]
        [Authorization(PermissionTypeEnum.Update6)]
        public async Task<IActionResult> Print(int operationRecordId, [FromQuery] string paperSize = "A4", [FromQuery] string lang = "ar")
        {
            var filePath = await service.Print(operationRecordId, paperSize, ClinicId, ClinicUserId, lang);
            if (filePath == null)
                return BadRequest();
            return await fileHelper.DownloadFileURL(filePath);
        }
    }
}
