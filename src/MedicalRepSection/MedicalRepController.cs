/*
 * Searches the clinic's medical reps, either from a posted search model or from a free-text term.
 * Each request is forwarded with the base controller's ClinicId and ClinicUserId, and the action
 * answers 400 when the service returns null.
 */
using ClinicModel.MedicalRepSection;
using ClinicServer.Middlewares;
using ClinicService.MedicalRepSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.MedicalRepSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.MedicalRepSection
{
    public class MedicalRepController : ApiBaseBusinessController<MedicalRep, MedicalRepViewModel, IMedicalRepService>
    {
        public MedicalRepController(IMedicalRepService service)
        {
            ser = service;
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Retrieve)]
        public async Task<IActionResult> Search(MedicalRepSearchModel model)
        {
            var result = await ser.Search(model, ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        /// <summary>
        /// Unlike Search, this action carries no Authorization attribute. includeIds is passed to
        /// the service as a raw string.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> SearchByTerm(string term, string includeIds)
        {
            var result = await ser.SearchByTerm(term, includeIds, ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }
    }
}
