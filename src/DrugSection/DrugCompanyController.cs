/*
 * Serves drug companies through the generic business controller base and overrides only the list
 * action. The override scopes the query to the caller's clinic and clinic user, and a null service
 * result becomes a 400.
 */
using ClinicService.DrugSection;
using ClinicServer.Middlewares;
using ClinicModel.DrugSection;
using HealthyPlusModel.DrugSection;
using HealthyPlusCore.Enums.Table;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.DrugSection;

public class DrugCompanyController : ApiBaseBusinessController<DrugCompany,
        DrugCompanyViewModel,
        IDrugCompanyService>
{
    public DrugCompanyController(IDrugCompanyService service)
    {
        ser = service;
    }

    [HttpGet]
    [ActionName("getall")]
    [Authorization(PermissionTypeEnum.ViewList)]
    public override async Task<IActionResult> GetAll()
    {
        var result = await ser.GetAll(ClinicId, ClinicUserId);
        if (result == null)
            return BadRequest();

        return Ok(result);
    }
}
