/*
 * Manages prescription templates: search by query text, fetch by id, upsert and delete. Each
 * action passes clinic and user context to the template service held in the field. A null or false
 * result becomes a 400 with no body.
 */
using ClinicModel.OperationRecordSection;
using ClinicServer.Middlewares;
using ClinicService.OperationRecordSection.Prescription;
using HealthyPlusCore.Enums.Table;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.OperationRecordSection
{
    public class PrescriptionTemplateController : ApiBaseController
    {
        private readonly IPrescriptionTemplateService service;

        public PrescriptionTemplateController(IPrescriptionTemplateService service)
        {
            this.service = service;
        }
        [HttpGet("Search")]
        [Authorization(PermissionTypeEnum.Select, PermissionTypeEnum.Prescribe)]
        public async Task<IActionResult> Search([FromQuery] string q)
        {
            var model = await service.Search(q, ClinicId, ClinicUserId);
            if (model == null)
                return BadRequest();
            return Ok(model);
        }
        [HttpGet("GetById/{id}")]
        [Authorization(PermissionTypeEnum.Prescribe, PermissionTypeEnum.Select)]
        public async Task<IActionResult> GetById(int id)
        {
            var model = await service.GetById(id, ClinicId,ClinicUserId);
            if (model is null)
                return BadRequest();
            return Ok(model);
        }

        [HttpPost("Upsert")]
        [Authorization(PermissionTypeEnum.Insert, PermissionTypeEnum.Upsert, PermissionTypeEnum.Update)]
        public async Task<IActionResult> Upsert(PrescriptionTemplateViewModel model)
        {
            // The incoming model is replaced by what the service returns, so the 200 body is the
            // service's version of the template.
            model = await service.Upsert(model, ClinicId, ClinicUserId);
            if (model is null)
                return BadRequest();
            return Ok(model);
        }
        [HttpDelete("Delete/{id}")]
        [Authorization(PermissionTypeEnum.Delete)]
        public async Task<IActionResult> Delete(int id)
        {
            // Calls SoftDelete for the id. False gives a 400, and true gives an empty 200.
            var result = await service.SoftDelete(id, ClinicId, ClinicUserId);
            if (result == false)
                return BadRequest();
            return Ok();
        }
    }
}
