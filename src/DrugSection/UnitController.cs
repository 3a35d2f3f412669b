/*
 * Serves drug units on the generic business controller base. It overrides only GetAll, so that the
 * call passes the caller's ClinicId and ClinicUserId to IUnitService.GetAll and needs the DrugUnit
 * permission.
 */
using ClinicModel.DrugSection;
using ClinicServer.Middlewares;
using ClinicService.DrugSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.DrugSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.DrugSection;

public class UnitController : ApiBaseBusinessController<Unit, UnitViewModel, IUnitService>
{
    public UnitController(IUnitService service)
    {
        ser = service;
    }

    [HttpGet]
    [ActionName("getall")]
    [Authorization(PermissionTypeEnum.DrugUnit)]
    public override async Task<IActionResult> GetAll()
    {
        var response = await ser.GetAll(ClinicId, ClinicUserId);
        if (response == null)
        {
            // A null list yields 400, not an empty 200.
            return BadRequest();
        }

        return Ok(response);
    }
}
