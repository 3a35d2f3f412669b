/*
 * Serves sales bill record reports: a row search, its totals, the item lines of one bill, and an
 * export, each delegating to ISalesBillService with the inherited ClinicId and ClinicUserId. The
 * data actions map a null result to 400 and anything else to 200. The export gets a file path from
 * the service and passes it to IFileHelper, which builds the download response.
 */
using ClinicModel.StockTransactionSection.Sales;
using ClinicServer.Middlewares;
using ClinicService.StockTransactionSection.Sales;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusCore.Enums.Table;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.StockTransactionSection.Sales
{
    public class SalesBillRecordReportController : ApiBaseController
    {
        #region Properties

        private ISalesBillService salesBillService;
        private IFileHelper fileHelper;

        public SalesBillRecordReportController(
            ISalesBillService service,
            IFileHelper fileHelper)
        {
            salesBillService = service;
            this.fileHelper = fileHelper;
        }

        #endregion

        #region Post

        [HttpPost]
        [Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> SearchRecordReport(SalesBillSearchModel model)
        {
            var res = await salesBillService.SearchRecordReport(model, ClinicId, ClinicUserId);
            if (res == null)
                return BadRequest();
            return Ok(res);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> SearchRecordReportTotal(SalesBillSearchModel model)
        {
            // Takes the same search model as SearchRecordReport, so a client can send one filter
            // to both actions and receive the rows and their totals separately.
            var res = await salesBillService.SearchRecordReportTotal(model, ClinicId, ClinicUserId);
            if (res == null)
                return BadRequest();
            return Ok(res);
        }

        [HttpGet]
        [Route("ReportItemLines/{id}")]
        [Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> GetReportItemLines(int id)
        {
            // The id comes from the segment after the literal ReportItemLines part of the route,
            // and a null result from the service becomes 400.
            var res = await salesBillService.GetReportItemLines(id, ClinicId, ClinicUserId);
            if (res == null)
                return BadRequest();
            return Ok(res);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.ExportExcel)]
        public async Task<IActionResult> SalesBillReport(SalesBillSearchModel model)
        {
            // The "ar" argument is fixed, so every export is requested with that same value
            // whoever the caller is; a null path is answered with 400 before the file helper is
            // called.
            var filePath = await salesBillService.ExportSalesBillReport(model, ClinicId, ClinicUserId, "ar");
            if (filePath == null)
            {
                return BadRequest();
            }
            return await fileHelper.DownloadFileURL(filePath);
        }

        #endregion Post
    }
}
