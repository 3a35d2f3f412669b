/*
 * Serves branch money-transaction endpoints: statistics, searches and filter lookups for a branch,
 * settling a transfer, and a balance repair action. Each action passes the request data plus the
 * inherited ClinicId, and ClinicUserId where the service takes it, to
 * IBranchMoneyTransactionService. A null reply becomes 400 Bad Request, and the boolean repair
 * call fails on false.
 */
using ClinicModel.ClinicSection;
using ClinicService.ClinicSection;
using ClinicServer.Middlewares;
using HealthyPlusCore.Enums.Table;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.ClinicSection;

public class BranchMoneyTransactionController : ApiBaseController
{
    /// <summary>
    /// Unlike the business controllers, this class holds its own service reference, which is set
    /// once in the constructor.
    /// </summary>
    private readonly IBranchMoneyTransactionService ser;

    public BranchMoneyTransactionController(IBranchMoneyTransactionService service)
    {
        ser = service;
    }

    [HttpGet]
    [Authorization(PermissionTypeEnum.Show)]
    public async Task<IActionResult> GetStatics(int currentBranchId)
    {
        // Only the clinic and branch ids are sent here; GetStatics receives no user id.
        var data = await ser.GetStatics(ClinicId, currentBranchId);
        if (data == null)
        {
            return BadRequest();
        }

        return Ok(data);
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.Search)]
    public async Task<IActionResult> Search(ClinicBranchBalanceOperationViewModel model)
    {
        var data = await ser.Search(model, ClinicId, ClinicUserId);
        if (data == null)
        {
            return BadRequest();
        }

        return Ok(data);
    }

    [HttpGet]
    [Authorization(PermissionTypeEnum.Search)]
    public async Task<IActionResult> GetFilterLookups(int currentBranchId, int otherBranchId)
    {
        // Both branch ids go to the service ahead of the clinic id, matching the service method's
        // parameter order.
        var data = await ser.GetFilterLookups(currentBranchId, otherBranchId, ClinicId);
        if (data == null)
        {
            return BadRequest();
        }

        return Ok(data);
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.UpdateMoney)]
    public async Task<IActionResult> SettleTransaction(ClinicMoneyTransferViewModel model)
    {
        // Settling takes a transfer view model and requires the UpdateMoney permission, the same
        // as the repair action below.
        var data = await ser.SettleTransaction(model, ClinicId, ClinicUserId);
        if (data == null)
        {
            return BadRequest();
        }

        return Ok(data);
    }

    [HttpGet]
    [Authorization(PermissionTypeEnum.UpdateMoney)]
    public async Task<IActionResult> FixBranchOperationBalances()
    {
        // This takes no input beyond the clinic id. A false result maps to 400, and true is
        // returned as the body.
        var data = await ser.FixBranchOperationBalances(ClinicId);
        if (!data)
        {
            return BadRequest();
        }

        return Ok(data);
    }
}
