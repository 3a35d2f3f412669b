/*
 * Exposes stock transfers over HTTP on top of ApiBaseBusinessController, overriding its Insert,
 * Edit, Delete and GetById and adding Search, GetExternalTransferById and
 * ChangeStockTransferStatus. Each action forwards its input, with the inherited ClinicId and
 * ClinicUserId, to IStockTransferService. Results come back as dynamic, and a null result maps to
 * a bare 400. Delete instead maps false to 400 and true to an empty 200. No exceptions are caught
 * here, so service errors propagate to the request pipeline.
 */
using ClinicModel.StockTransactionSection;
using ClinicModel.StockTransactionSection.Sales;
using ClinicServer.Middlewares;
using ClinicService.StockTransactionSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.StockTransactionSection;
using Microsoft.AspNetCore.Mvc;
using ApiBaseBusinessController = ClinicServer.Controllers.ApiBaseBusinessController<
    HealthyPlusModel.StockTransactionSection.StockTransfer,
    ClinicModel.StockTransactionSection.StockTransferViewModel,
    ClinicService.StockTransactionSection.IStockTransferService>;

namespace ClinicServer.Controllers.StockTransactionSection
{
    public class StockTransferController : ApiBaseBusinessController
    {
        public StockTransferController(IStockTransferService service)
        {
            // ser is declared by the base business controller, and every action reads it, so it
            // must be assigned here.
            ser = service;
        }
        #region Post

        [HttpPost]
        [Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> Search(StockTransferSearchModel model)
        {
            var res = await ser.Search(model, ClinicId, ClinicUserId);
            if (res == null)
                return BadRequest();
            return Ok(res);
        }

        #endregion Post

        #region Put

        [HttpPost]
        [ActionName("insert")]
        [Authorization(PermissionTypeEnum.Add)]
        public override async Task<IActionResult> Insert(StockTransferViewModel model)
        {
            var res = await ser.Insert<dynamic>(model, ClinicId, ClinicUserId);
            if (res == null)
                return BadRequest();
            return Ok(res);
        }

        [HttpPut]
        [ActionName("edit")]
        [Authorization(PermissionTypeEnum.Edit, PermissionTypeEnum.EditReceipt)]
        public override async Task<IActionResult> Edit(StockTransferViewModel model)
        {
            var res = await ser.Edit<dynamic>(model, ClinicId, ClinicUserId);
            if (res == null)
                return BadRequest();
            return Ok(res);
        }

        [HttpDelete]
        [ActionName("delete")]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.Delete)]
        public override async Task<IActionResult> Delete(int id)
        {
            // False from the service becomes a bare 400; true becomes 200 with an empty body.
            var res = await ser.Delete(id, ClinicId, ClinicUserId);
            if (!res)
                return BadRequest();
            return Ok();
        }

        [HttpGet]
        [ActionName("getbyid")]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.ViewDetails)]
        public override async Task<IActionResult> GetById(int id)
        {
            var res = await ser.GetById<dynamic>(id, ClinicId, ClinicUserId);
            if (res == null)
                return BadRequest();
            return Ok(res);
        }

        [HttpGet]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.ViewDetails)]
        public async Task<IActionResult> GetExternalTransferById(int id)
        {
            // Shares the id route shape and the ViewDetails permission with GetById but calls a
            // separate service method, so the body may differ from GetById for the same id.
            var res = await ser.GetExternalTransferById<dynamic>(id, ClinicId, ClinicUserId);
            if (res == null)
                return BadRequest();
            return Ok(res);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Edit, PermissionTypeEnum.EditReceipt)]
        public async Task<IActionResult> ChangeStockTransferStatus(StockTransferViewModel model)
        {
            // A status change takes the full view model rather than just an id, and requires the
            // same permissions as Edit; a null result from the service becomes 400.
            var res = await ser.ChangeStockTransferStatus<dynamic>(model, ClinicId, ClinicUserId);
            if (res == null)
                return BadRequest();
            return Ok(res);
        }

        #endregion Put
    }
}
