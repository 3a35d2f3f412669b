/*
 * Provides a search endpoint for promotional companies on top of the shared business controller.
 * It sends the posted search model with the caller's ClinicId and ClinicUserId to
 * IPromotionalCompanyService and returns 400 when the service yields null.
 */
using ClinicModel.MedicalRepSection;
using ClinicServer.Middlewares;
using ClinicService.MedicalRepSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.MedicalRepSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.MedicalRepSection
{
    public class PromotionalCompanyController : ApiBaseBusinessController<PromotionalCompany, PromotionalCompanyViewModel, IPromotionalCompanyService>
    {
        public PromotionalCompanyController(IPromotionalCompanyService service)
        {
            // Sets the inherited ser that Search calls.
            ser = service;
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Retrieve)]
        public async Task<IActionResult> Search(PromotionalCompanySearchModel model)
        {
            var result = await ser.Search(model, ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }
    }
}
