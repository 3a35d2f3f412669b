/*
 * Handles creating, editing and deleting clinic money transfers. Each action is guarded by the
 * matching Add, Edit or Delete permission and delegated to IClinicMoneyTransferService with the
 * inherited ClinicId and ClinicUserId.
 */
using System.Threading.Tasks;
using ClinicModel.ClinicSection;
using ClinicService.ClinicSection;
using ClinicServer.Middlewares;
using HealthyPlusCore.Enums.Table;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.ClinicSection;

public class ClinicMoneyTransferController : ApiBaseController
{
    private readonly IClinicMoneyTransferService ser;

    public ClinicMoneyTransferController(IClinicMoneyTransferService service)
    {
        ser = service;
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.Add)]
    public async Task<IActionResult> Insert(ClinicMoneyTransferViewModel model)
    {
        // The service's reply is returned as the body. A null reply means the insert was refused
        // and yields 400.
        var data = await ser.Insert(model, ClinicId, ClinicUserId);
        if (data == null)
        {
            return BadRequest();
        }

        return Ok(data);
    }

    [HttpPut]
    [Authorization(PermissionTypeEnum.Edit)]
    public async Task<IActionResult> Edit(ClinicMoneyTransferViewModel model)
    {
        var data = await ser.Edit(model, ClinicId, ClinicUserId);
        if (data == null)
        {
            return BadRequest();
        }
        return Ok(data);
    }

    [HttpDelete]
    [Authorization(PermissionTypeEnum.Delete)]
    [Route("{id}")]
    public async Task<IActionResult> Delete(int id)
    {
        // The transfer id comes from the route segment. Delete also treats a null reply as
        // failure, rather than returning a bool.
        var data = await ser.Delete(id, ClinicId, ClinicUserId);
        if (data == null)
        {
            return BadRequest();
        }

        return Ok(data);
    }
}
