/*
 * Serves a clinic's drug records on the generic business controller base, which keeps its service
 * in ser, and adds drug-specific actions. These are a unit-price update that goes to the separate
 * IDrugPriceService, searches, lock removal and barcode printing. Each action passes ClinicId and
 * ClinicUserId to its service, and a null or false result becomes 400. The barcode action gets a
 * file path from the service and hands it to IFileHelper to build the download.
 */
using ClinicModel.DrugPriceSection;
using ClinicModel.DrugSection;
using ClinicServer.Middlewares;
using ClinicService.DrugPriceSection;
using ClinicService.DrugSection;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models;
using HealthyPlusModel.DrugSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.DrugSection;

public class DrugController : ApiBaseBusinessController<Drug, DrugViewModel, IDrugService>
{
    private readonly IFileHelper fileHelper;
    private readonly IDrugPriceService drugPriceService;
    public DrugController(
        IDrugService service,
        IFileHelper fileHelper,
        IDrugPriceService drugPriceService)
    {
        // ser is the field that the actions below call, so it is set here rather than through a
        // base constructor.
        ser = service;
        this.fileHelper = fileHelper;
        this.drugPriceService = drugPriceService;
    }

    [HttpPut]
    [ActionName(nameof(UpdateUnitPrice))]
    [Authorization(PermissionTypeEnum.DrugPriceItem, PermissionTypeEnum.ManageDrugPrice)]
    public async Task<IActionResult> UpdateUnitPrice([FromBody] UpdateDrugUnitPriceModel model)
    {
        // The checks and error texts are the same as in DrugPriceController.UpdateUnitPrice, so
        // both routes answer a bad body or a failed update in the same way.
        if (model == null || model.DrugUnitId <= 0)
        {
            return BadRequest(new ErrorViewModel<string>("Invalid request body"));
        }

        var (success, error) = await drugPriceService.UpdateUnitPrice(
            model, ClinicId, ClinicUserId);

        if (!success)
        {
            return BadRequest(new ErrorViewModel<string>(error ?? "Update failed"));
        }

        return Ok();
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.ListDrug)]
    public async Task<IActionResult> Search(DrugSearchModel model)
    {
        var response = await ser.Search(model, ClinicId, ClinicUserId);
        if (response == null)
        {
            return BadRequest();
        }

        return Ok(response);
    }

    [HttpGet]
    public async Task<IActionResult> SearchByTerm(string term)
    {
        var response = await ser.SearchByTerm(term, ClinicId, ClinicUserId);
        if (response == null)
        {
            return BadRequest();
        }

        return Ok(response);
    }

    [HttpGet]
    [Route("{drugId}")]
    [ActionName(nameof(RemoveLock))]
    [Authorization(PermissionTypeEnum.DrugLock)]
    public virtual async Task<IActionResult> RemoveLock(int drugId)
    {
        var response = await ser.RemoveLock(drugId, ClinicId, ClinicUserId);
        // A false result from RemoveLock yields 400. On success the body is the value true.
        if (!response)
        {
            return BadRequest();
        }

        return Ok(response);
    }

    [HttpGet]
    [Route("~/Drug/PrintBarcode/{id}")]
    [ActionName(nameof(PrintBarcode))]
    [Authorization(PermissionTypeEnum.DrugBarCode)]
    public virtual async Task<IActionResult> PrintBarcode(int id)
    {
        var filePath = await ser.PrintBarcode(id, ClinicId, ClinicUserId);
        if (filePath == null)
        {
            return BadRequest();
        }

        // The response is whatever DownloadFileURL builds from the path that PrintBarcode
        // returned.
        return await this.fileHelper.DownloadFileURL(filePath);
    }
}
