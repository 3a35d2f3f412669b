/*
 * Exposes a clinic's drug prices over HTTP. Both actions forward the caller's ClinicId and
 * ClinicUserId to IDrugPriceService and turn its result into a status code: Prices lists the
 * prices and UpdateUnitPrice changes one unit price.
 */
using ClinicModel.DrugPriceSection;
using ClinicServer.Middlewares;
using ClinicService.DrugPriceSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.DrugPriceSection;

public class DrugPriceController : ApiBaseController
{
    IDrugPriceService drugPriceService;
    public DrugPriceController(IDrugPriceService drugPriceService)
    {
        this.drugPriceService = drugPriceService;
    }

    [HttpGet]
    [Authorization(PermissionTypeEnum.ListDrug)]
    public async Task<IActionResult> Prices()
    {
        var response = await drugPriceService.GetPrices(ClinicId, ClinicUserId);
        // A null result from GetPrices becomes a bare 400 with no body.
        if (response == null)
            return BadRequest();
        return Ok(response);
    }

    [HttpPut]
    [Authorization(PermissionTypeEnum.DrugPriceItem, PermissionTypeEnum.ManageDrugPrice)]
    public async Task<IActionResult> UpdateUnitPrice([FromBody] UpdateDrugUnitPriceModel model)
    {
        // A missing body or a non-positive DrugUnitId is rejected before the service is called, so
        // ids such as 0 or -3 never reach UpdateUnitPrice.
        if (model == null || model.DrugUnitId <= 0)
        {
            return BadRequest(new ErrorViewModel<string>("Invalid request body"));
        }

        var (success, error) = await drugPriceService.UpdateUnitPrice(
            model, ClinicId, ClinicUserId);

        if (!success)
        {
            // If the service reports failure without a message, the fallback text "Update failed"
            // is sent instead.
            return BadRequest(new ErrorViewModel<string>(error ?? "Update failed"));
        }

        return Ok();
    }
}
