/*
 * Exposes HTTP endpoints for recording stock coming into a clinic, stock going out, and reading or
 * exporting stock reports. Each action passes the request model or id, together with the inherited
 * ClinicId and ClinicUserId, to an injected service. A null or false service result becomes 400
 * Bad Request, and any other result is returned with 200 OK. Every action carries an Authorization
 * attribute naming the permission it needs. The two export actions pass the fixed language code
 * "ar" and hand the service's result to the file helper, which builds the response.
 */
using HealthyPlusModel.StockTransactionSection;
using ClinicService.StockTransactionSection;
using ClinicModel.StockTransactionSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models;
using ClinicServer.Middlewares;
using Microsoft.AspNetCore.Mvc;
using DraleTecCommonHelper.DraleTecFile.Services;

namespace ClinicServer.Controllers.StockTransactionSection
{
    /// <summary>
    /// Handles incoming stock records, using the generic business base controller typed to
    /// StockIncoming, its view model and its service.
    /// </summary>
    public class StockIncomingController : ApiBaseBusinessController<StockIncoming, StockIncomingViewModel, IStockIncomingService>
    {
        public StockIncomingController(IStockIncomingService service)
        {
            // Every action in this class calls through the inherited ser field, so the service is
            // stored here before any request runs.
            ser = service;
        }

        /// <summary>
        /// Search is declared with new, not override, because it takes the incoming-specific search
        /// model. A call made through a base-class reference therefore reaches the base Search, not
        /// this one.
        /// </summary>
        [HttpPost]
        [Authorization(PermissionTypeEnum.List)]
        public async new Task<IActionResult> Search(StockIncomingSearchModel model)
        {
            var data = await ser.Search(model, ClinicId, ClinicUserId);
            // The service signals failure or no result with null, and the client gets an empty 400
            // for it.
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }

        [HttpGet]
        [ActionName("getbyid")]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.View)]
        public override async Task<IActionResult> GetById(int id)
        {
            // A record that is not found comes back as null and is reported as 400, not 404.
            var result = await ser.GetById(id, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            return Ok(result);
        }

        [HttpPost]
        [ActionName("insert")]
        [Authorization(PermissionTypeEnum.Add)]
        public override async Task<IActionResult> Insert(StockIncomingViewModel model)
        {
            var result = await ser.Insert(model, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            return Ok(result);
        }

        /// <summary>
        /// Edit names both Edit and EditClosedDayTransaction. Whether the caller needs both or
        /// either one is decided inside the Authorization attribute.
        /// </summary>
        [HttpPut]
        [ActionName("edit")]
        [Authorization(PermissionTypeEnum.Edit, PermissionTypeEnum.EditClosedDayTransaction)]
        public override async Task<IActionResult> Edit(StockIncomingViewModel model)
        {
            var result = await ser.Edit(model, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            return Ok(result);
        }

        [HttpDelete]
        [ActionName("delete")]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.Delete)]
        public async override Task<IActionResult> Delete(int id)
        {
            var result = await ser.Delete(id, ClinicId, ClinicUserId);
            // Delete returns a bool instead of an object. False maps to 400, and true maps to an
            // empty 200 with no body.
            if (!result)
            {
                return BadRequest();
            }
            return Ok();
        }
    }

    /// <summary>
    /// Handles outgoing stock records in the same way as the incoming controller, and adds a
    /// total-withdrawals query.
    /// </summary>
    public class StockOutcomingController : ApiBaseBusinessController<StockOutcoming, StockOutcomingViewModel, IStockOutcomingService>
    {
        public StockOutcomingController(IStockOutcomingService service)
        {
            ser = service;
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.List)]
        public async new Task<IActionResult> Search(StockOutcomingSearchModel model)
        {
            var data = await ser.Search(model, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }

        /// <summary>
        /// The total-withdrawals query is gated by ExchangePermissionReport, not List, so a user
        /// who can search outgoing records may still be refused here.
        /// </summary>
        [HttpPost]
        [Authorization(PermissionTypeEnum.ExchangePermissionReport)]
        public async Task<IActionResult> TotalWithdrawals(TotalWithdrawalsSearchModel model)
        {
            var data = await ser.TotalWithdrawals(model, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }

        [HttpPost]
        [ActionName("insert")]
        [Authorization(PermissionTypeEnum.Add)]
        public override async Task<IActionResult> Insert(StockOutcomingViewModel model)
        {
            var result = await ser.Insert(model, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            return Ok(result);
        }

        [HttpPut]
        [ActionName("edit")]
        [Authorization(PermissionTypeEnum.Edit, PermissionTypeEnum.EditClosedDayTransaction)]
        public override async Task<IActionResult> Edit(StockOutcomingViewModel model)
        {
            var result = await ser.Edit(model, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            return Ok(result);
        }

        [HttpDelete]
        [ActionName("delete")]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.Delete)]
        public async override Task<IActionResult> Delete(int id)
        {
            var result = await ser.Delete(id, ClinicId, ClinicUserId);
            if (!result)
            {
                return BadRequest();
            }
            return Ok();
        }

        [HttpGet]
        [ActionName("getbyid")]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.View)]
        public override async Task<IActionResult> GetById(int id)
        {
            var result = await ser.GetById(id, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            return Ok(result);
        }
    }
    /// <summary>
    /// Derives from the plain ApiBaseController, not the generic business base, so it has no ser
    /// field. It keeps its own report service and file helper instead.
    /// </summary>
    public class StockTransactionReportController : ApiBaseController
    {
        /// <summary>
        /// Assigned only in the constructor, although it is not marked readonly, unlike the file
        /// helper.
        /// </summary>
        private IStockTransactionReportService _reportService;
        private readonly IFileHelper _fileHelper;

        public StockTransactionReportController(IStockTransactionReportService service,IFileHelper fileHelper)
        {
            _reportService = service;
            _fileHelper = fileHelper;
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.List)]
        public async Task<IActionResult> ActualStockDrug(StockTransactionReportSearchModel model)
        {
            var data = await _reportService.ActualStockDrug(model, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }
        /// <summary>
        /// Export action that asks the service for the actual-stock report with the language code
        /// fixed to "ar". Whatever IActionResult the file helper builds from that result is
        /// returned unchanged.
        /// </summary>
        [HttpPost]
        [Authorization(PermissionTypeEnum.ExportFiles)]
        public async Task<IActionResult> ActualStockDrugReport(StockTransactionReportSearchModel model)
        {
            var data = await _reportService.ExportActualStockDrug(model, ClinicId, ClinicUserId,"ar");
            // The null check comes first, so the file helper never receives a null export result.
            if (data == null) 
            { 
                return BadRequest();
            }
            return await _fileHelper.DownloadFileURL(data);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.List)]
        public async Task<IActionResult> StocksBalance(StockTransactionReportSearchModel model)
        {
            // Returns the stock balances as plain data with 200 OK. Unlike the export actions, it
            // creates no file.
            var data = await _reportService.StocksBalance(model, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.List)]
        public async Task<IActionResult> StockTransactionLog(StockTransactionReportSearchModel model)
        {
            // Returns the transaction log entries as data, using the same search model as the
            // other reports.
            var data = await _reportService.StockTransactionLog(model, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }


        [HttpPost]
        [Authorization(PermissionTypeEnum.ExportFiles)]
        public async Task<IActionResult> StockTransactionLogReport(StockTransactionReportSearchModel model)
        {
            // Mirrors the actual-stock export: a fixed "ar" language code, a null result mapped to
            // 400, and otherwise the file helper's download response.
            var data = await _reportService.ExportStockTransactionLog(model, ClinicId, ClinicUserId,"ar");
            if (data == null)
            {
                return BadRequest();
            }
            return await _fileHelper.DownloadFileURL(data);
        }
    }
}
