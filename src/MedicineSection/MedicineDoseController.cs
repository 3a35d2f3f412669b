/*
 * Serves medicine dose searches by a free-text query, delegating to the injected service with
 * clinic and user context.
 */
using ClinicModel.MedicineSection;
using ClinicServer.Middlewares;
using ClinicService.MedicineSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.MedicineSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.MedicineSection
{
    public class MedicineDoseController : ApiBaseBusinessController<MedicineDose, MedicineDoseViewModel,
        IMedicineDoseService>
    {
        public MedicineDoseController(IMedicineDoseService service) : base()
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
