/*
 * Exposes returned sales bills over HTTP. Each action forwards its input, plus the ClinicId and
 * ClinicUserId inherited from ApiBaseController, to IReturnedSalesBillService and turns the result
 * into a response. Actions that return a value answer 400 with no body when the service gives
 * null, and 200 with the value otherwise. Delete instead maps false to 400 and true to an empty
 * 200. The controller keeps no state beyond the injected service, so its calls can come in any
 * order.
 */
using ClinicModel.StockTransactionSection.Sales;
using ClinicServer.Middlewares;
using ClinicService.StockTransactionSection.Sales;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.StockTransactionSection.Sales;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.StockTransactionSection.Sales
{
    public class ReturnedSalesBillController : ApiBaseController
    {
        private readonly IReturnedSalesBillService ser;

        public ReturnedSalesBillController(IReturnedSalesBillService service)
        {
            ser = service;
        }

        #region Get

        [HttpGet]
        [ActionName("getbyid")]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.ViewDetails)]
        public async Task<IActionResult> GetById(int id)
        {
            // The service is asked for a dynamic result, so the JSON body takes whatever shape the
            // service returns; any null result, whatever its cause, becomes 400 rather than 404.
            var res = await ser.GetById<dynamic>(id, ClinicId, ClinicUserId);
            if (res == null)
                return BadRequest();
            return Ok(res);
        }

        #endregion Get

        #region Put

        [HttpPost]
        [ActionName("insert")]
        [Authorization(PermissionTypeEnum.Add)]
        public virtual async Task<IActionResult> Insert(ReturnedSalesBillViewModel model)
        {
            var res = await ser.Insert<dynamic>(model, ClinicId, ClinicUserId);
            if (res == null)
                return BadRequest();
            return Ok(res);
        }

        [HttpPut]
        [ActionName("edit")]
        [Authorization(PermissionTypeEnum.Edit, PermissionTypeEnum.EditReceipt)]
        public virtual async Task<IActionResult> Edit(ReturnedSalesBillViewModel model)
        {
            var res = await ser.Edit<dynamic>(model, ClinicId, ClinicUserId);
            if (res == null)
                return BadRequest();
            return Ok(res);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> Search(ReturnedSalesBillSearchModel model)
        {
            var res = await ser.Search(model, ClinicId, ClinicUserId);
            if (res == null)
                return BadRequest();
            return Ok(res);
        }

        [HttpDelete]
        [ActionName("delete")]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.Delete)]
        public virtual async Task<IActionResult> Delete(int id)
        {
            var res = await ser.Delete(id, ClinicId, ClinicUserId);
            // The service reports deletion only as success or failure, so a successful call
            // returns 200 with an empty body.
            if (!res)
                return BadRequest();
            return Ok();
        }

        [HttpGet]
        [Route("{salesBillCode}/{clinicBranchId}")]
        [Authorization(PermissionTypeEnum.ViewDetails)]
        public async Task<IActionResult> CheckReturnedSalesBill(int salesBillCode, int clinicBranchId)
        {
            // Both route segments bind to ints, so a request ending in /15/3 checks sales bill
            // code 15 in clinic branch 3, scoped by the caller's clinic and user.
            var res = await ser.CheckReturnedSalesBill<dynamic>(salesBillCode, clinicBranchId, ClinicId, ClinicUserId);
            if (res == null)
                return BadRequest();
            return Ok(res);
        }
        #endregion Put

    }
}
