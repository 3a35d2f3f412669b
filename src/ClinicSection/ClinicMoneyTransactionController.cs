/*
 * Exposes clinic money-transaction reporting on top of the generic business controller: a search,
 * summaries grouped by locker, type, day, month and year, overall statistics, expense totals by
 * category, and profit and loss figures. Every action takes the same
 * ClinicMoneyTransactionSearchModel and adds the inherited ClinicId and ClinicUserId. A null
 * service result becomes 400 Bad Request; otherwise the response is 200 with the data.
 */
using ClinicModel.ClinicSection;
using ClinicService.ClinicSection;
using ClinicServer.Middlewares;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.ClinicSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.ClinicSection;

public class ClinicMoneyTransactionController : ApiBaseBusinessController<ClinicMoneyTransaction, ClinicMoneyTransactionViewModel, IClinicMoneyTransactionService>
{
    public ClinicMoneyTransactionController(IClinicMoneyTransactionService service)
    {
        // This assigns the inherited ser field, which both the base actions and the actions below
        // call.
        ser = service;
    }
    [HttpPost]
    [Authorization(PermissionTypeEnum.Search)]
    public async Task<IActionResult> Search(ClinicMoneyTransactionSearchModel model)
    {
        // The plain search needs only the Search permission, the same as the grouped summaries
        // that follow.
        var data = await ser.Search(model, ClinicId, ClinicUserId);
        if (data == null)
        {
            return BadRequest();
        }

        return Ok(data);
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.Search)]
    public async Task<IActionResult> SummeryByLocker(ClinicMoneyTransactionSearchModel model)
    {
        // The SummeryBy actions differ only in which service method they call. Each receives the
        // identical filter model, so the endpoint chooses the grouping, not a field in the
        // request.
        var data = await ser.SummeryByLocker(model, ClinicId, ClinicUserId);
        if (data == null)
        {
            return BadRequest();
        }

        return Ok(data);
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.Search)]
    public async Task<IActionResult> SummeryByType(ClinicMoneyTransactionSearchModel model)
    {
        var data = await ser.SummeryByType(model, ClinicId, ClinicUserId);
        if (data == null)
        {
            return BadRequest();
        }

        return Ok(data);
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.Search)]
    public async Task<IActionResult> SummeryByDay(ClinicMoneyTransactionSearchModel model)
    {
        var data = await ser.SummeryByDay(model, ClinicId, ClinicUserId);
        if (data == null)
        {
            return BadRequest();
        }

        return Ok(data);
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.Search)]
    public async Task<IActionResult> SummeryByMonth(ClinicMoneyTransactionSearchModel model)
    {
        var data = await ser.SummeryByMonth(model, ClinicId, ClinicUserId);
        if (data == null)
        {
            return BadRequest();
        }

        return Ok(data);
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.Search)]
    public async Task<IActionResult> SummeryByYear(ClinicMoneyTransactionSearchModel model)
    {
        var data = await ser.SummeryByYear(model, ClinicId, ClinicUserId);
        if (data == null)
        {
            return BadRequest();
        }

        return Ok(data);
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.Show)]
    public async Task<IActionResult> Statistics(ClinicMoneyTransactionSearchModel model)
    {
        // Statistics, ExpenseSummeryByCategory and ProfitLossNumbers require the Show permission
        // instead of Search, though they accept the same filter model.
        var data = await ser.Statistics(model, ClinicId, ClinicUserId);
        if (data == null)
        {
            return BadRequest();
        }

        return Ok(data);
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.Show)]
    public async Task<IActionResult> ExpenseSummeryByCategory(ClinicMoneyTransactionSearchModel model)
    {
        var data = await ser.ExpenseSummeryByCategory(model, ClinicId, ClinicUserId);
        if (data == null)
        {
            return BadRequest();
        }

        return Ok(data);
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.Show)]
    public async Task<IActionResult> ProfitLossNumbers(ClinicMoneyTransactionSearchModel model)
    {
        // As in the other actions, null is the only failure signal checked, so an empty result
        // object still returns 200.
        var data = await ser.ProfitLossNumbers(model, ClinicId, ClinicUserId);
        if (data == null)
        {
            return BadRequest();
        }

        return Ok(data);
    }
    
}
