/*
 * Serves the profit and loss report: summary and detail queries, the clinic's expense category
 * settings, and an Excel export. The export's output is handed to the file helper for download.
 * The queries pass the search model with the inherited ClinicId and ClinicUserId to
 * IProfitLossReportService.
 */
using ClinicModel.ClinicSection;
using ClinicService.ClinicSection;
using ClinicServer.Middlewares;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusCore.Enums.Table;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.ClinicSection;

public class ProfitLossReportController : ApiBaseController
{
    private IProfitLossReportService ser;
    /// <summary>
    /// ExportExcel is the only user of this file helper, which turns the service's export result
    /// into the response.
    /// </summary>
    private IFileHelper fileService;

    public ProfitLossReportController(IProfitLossReportService service, IFileHelper fileHelper)
    {
        ser = service;
        fileService = fileHelper;
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.Search)]
    public async Task<IActionResult> Report(ProfitLossReportSearchModel model)
    {
        var data = await ser.Report(model, ClinicId, ClinicUserId);
        if (data == null)
        {
            return BadRequest();
        }

        return Ok(data);
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.Search)]
    public async Task<IActionResult> Detail(ProfitLossReportSearchModel model)
    {
        var data = await ser.Detail(model, ClinicId, ClinicUserId);
        if (data == null)
        {
            return BadRequest();
        }

        return Ok(data);
    }

    [HttpGet]
    [Authorization(PermissionTypeEnum.Search)]
    public async Task<IActionResult> GetExpenseCategorySettings()
    {
        // Only the clinic id is used here. Unlike the other actions, the result goes to Ok without
        // a null check.
        var data = await ser.GetExpenseCategorySettings(ClinicId);
        return Ok(data);
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.ExportExcel)]
    public async Task<IActionResult> ExportExcel(ProfitLossReportSearchModel model)
    {
        // The export also receives the inherited Lang value. A null result gives 400 before the
        // file helper is called.
        var data = await ser.ExportExcel(model, ClinicId, ClinicUserId, Lang);
        if(data == null)
        {
            return BadRequest();
        }
        return await fileService.DownloadFileURL(data);
    }
}
