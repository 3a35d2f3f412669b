/*
 * Serves prescription drug searches by a free-text query, delegating to the injected service with
 * clinic and user context.
 */
using ClinicModel.OperationRecordSection;
using ClinicServer.Middlewares;
using ClinicService.OperationRecordSection.Prescription;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.OperationRecordSection.Prescription;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.OperationRecordSection
{
    public class PrescriptionDrugController : ApiBaseBusinessController<PrescriptionDrug, PrescriptionDrugViewModel,
        IPrescriptionDrugService>
    {
        public PrescriptionDrugController(IPrescriptionDrugService service) : base()
        {
            this.ser = service;
        }
        [HttpGet("Search")]
        [Authorization(PermissionTypeEnum.Select)]
        public async Task<IActionResult> Search([FromQuery] string q)
        {
            var model = await ser.Search(q, ClinicId, ClinicUserId);
            if (model == null)
                return BadRequest();
            return Ok(model);
        }
    }
}
