/*
 * Serves nurse searches: a filtered search and a term lookup, both delegated to the injected
 * service with clinic and user context. A null result from either becomes a 400.
 */
using ClinicModel.MedicalStaffSection;
using ClinicServer.Middlewares;
using ClinicService.MedicalStaffSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models;
using HealthyPlusModel.MedicalStaffSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.MedicalStaffSection
{
    public class NurseController : ApiBaseBusinessController<Nurse, NurseViewModel, INurseService>
    {
        public NurseController(INurseService service) : base()
        {
            this.ser = service;
        }
        [HttpPost]
        [Authorization(PermissionTypeEnum.Select)]
        public async Task<IActionResult> Search(NurseSearchModel model)
        {
            var viewModel = await ser.Search(model, ClinicId, ClinicUserId);
            if (viewModel == null)
                return BadRequest();
            return Ok(viewModel);
        }
        [HttpGet]
        public async Task<IActionResult> SearchByTerm(string term, string includeIds)
        {
            var result = await ser.SearchByTerm(term, includeIds, ClinicId, ClinicUserId);

            // A null result gives a 400 here, whereas DoctorController.SearchByTerm answers an
            // empty array.
            if (result is null)
                return BadRequest();
            return Ok(result);
        }
    }
}
