/*
 * Passes loyalty requests for the current clinic and clinic user to the loyalty service: category
 * rates, a patient's points balance, summary and transaction history, and redemption. No action
 * checks the service result, so whatever comes back goes straight into Ok.
 */
using ClinicModel.LoyaltySection;
using ClinicServer.Middlewares;
using ClinicService.LoyaltySection;
using HealthyPlusCore.Enums.Table;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.LoyaltySection;

/// <summary>
/// Reading loyalty data carries no Authorization attribute; changing rates and redeeming points do.
/// </summary>
public class LoyaltyController : ApiBaseController
{
    private ILoyaltyService _service;
    public LoyaltyController(ILoyaltyService service)
    {
        _service = service;
    }

    [HttpGet]
    public async Task<IActionResult> GetRates()
    {
        var result = await _service.GetRates(ClinicId, ClinicUserId);
        return Ok(result);
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.Update)]
    public async Task<IActionResult> UpsertRate([FromBody] LoyaltyOperationCategoryRateViewModel model)
    {
        var result = await _service.UpsertRate(model, ClinicId, ClinicUserId);
        return Ok(result);
    }

    /// <summary>
    /// A request without patientId in the query string binds it to 0, and that 0 is still sent to
    /// the service.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> GetPatientBalance([FromQuery] int patientId)
    {
        var result = await _service.GetPatientPointsBalance(patientId, ClinicId, ClinicUserId);
        return Ok(result);
    }

    [HttpGet]
    public async Task<IActionResult> GetPatientSummary([FromQuery] int patientId)
    {
        var result = await _service.GetPatientPointsSummary(patientId, ClinicId, ClinicUserId);
        return Ok(result);
    }

    /// <summary>
    /// take and skip default to 50 and 0 and are passed on unchanged; the controller puts no bound
    /// on either.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> GetPatientTransactions([FromQuery] int patientId, [FromQuery] int take = 50, [FromQuery] int skip = 0)
    {
        var result = await _service.GetPatientPointsTransactions(patientId, ClinicId, ClinicUserId, take, skip);
        return Ok(result);
    }

    /// <summary>
    /// Redeeming is guarded by the same Update permission as changing a rate.
    /// </summary>
    [HttpPost]
    [Authorization(PermissionTypeEnum.Update)]
    public async Task<IActionResult> Redeem([FromBody] RedeemLoyaltyViewModel model)
    {
        var result = await _service.Redeem(model, ClinicId, ClinicUserId);
        return Ok(result);
    }

}
