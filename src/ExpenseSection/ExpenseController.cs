/*
 * Serves expenses through the generic business controller base and adds a search and a report
 * export, both scoped to the caller's clinic and clinic user. The export passes the service result
 * to the injected file helper, which produces the download response.
 */
using ClinicService.ExpenseSection;
using ClinicModel.ExpenseSection;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusModel.ExpenseSection;
using HealthyPlusCore.Enums.Table;
using Microsoft.AspNetCore.Mvc;
using ClinicServer.Middlewares;

namespace ClinicServer.Controllers.ExpenseSection;

public class ExpenseController : ApiBaseBusinessController<Expense,
        ExpenseViewModel,
        IExpenseService>
{
    private readonly IFileHelper fileHelper;
    public ExpenseController (IExpenseService service, IFileHelper fileHelper)
    {
        this.fileHelper = fileHelper;
        ser = service;
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.ViewDetails)]
    public async Task<IActionResult> Search(ExpenseSearchModel model)
    {
        var result = await ser.Search(model, ClinicId, ClinicUserId);
        if (result == null)
            return BadRequest();

        return Ok(result);
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.ExportDataToFile)]
    public async Task<IActionResult> ExportExpenseReport(ExpenseSearchModel model)
    {
        // The report is always requested in "ar", whatever the search model holds.
        string language = "ar";
        var result = await ser.ExportExpenseReport(model, ClinicId, ClinicUserId, language);
        if (result == null)
            return BadRequest();

        // A null result has already returned 400, so the file helper only ever receives a non-null
        // value.
        return await fileHelper.DownloadFileURL(result);
    }
}
