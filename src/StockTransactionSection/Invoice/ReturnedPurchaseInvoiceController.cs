/*
 * Serves returned purchase invoices over HTTP. The class derives from ApiBaseController and keeps
 * its own injected service field. It offers get-by-id, insert, edit, search and delete, plus a
 * check keyed by purchase invoice code and clinic branch. Every action awaits one service call
 * that carries the inherited ClinicId and ClinicUserId, then maps null or false to 400 Bad Request
 * and any other result to 200 OK.
 */
using ClinicModel.StockTransactionSection.Invoice;
using ClinicServer.Middlewares;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models;
using HealthyPlusModel.StockTransactionSection.Invoice;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.StockTransactionSection.Invoice
{
    public class ReturnedPurchaseInvoiceController : ApiBaseController
    {
        /// <summary>
        /// This readonly field is set once in the constructor. The interface is written with its
        /// full namespace because this file has no using directive for
        /// ClinicService.StockTransactionSection.Invoice.
        /// </summary>
        private readonly ClinicService.StockTransactionSection.Invoice.IReturnedPurchaseInvoiceService ser;

        public ReturnedPurchaseInvoiceController(ClinicService.StockTransactionSection.Invoice.IReturnedPurchaseInvoiceService service)
        {
            this.ser = service;
        }


        [HttpGet]
        [Route("{purchaseInvoiceCode}/{clinicBranchId}")]
        [Authorization(PermissionTypeEnum.SelectByID)]
        public async Task<IActionResult> CheckReturnedPurchaseInvoice(int purchaseInvoiceCode, int clinicBranchId)
        {
            // Both route values come from path segments. For example, a GET ending in /15/2 binds
            // purchaseInvoiceCode 15 and clinicBranchId 2.
            var data = await ser.CheckReturnedPurchaseInvoice(purchaseInvoiceCode, clinicBranchId, this.ClinicId, this.ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }


      
        [HttpGet]
        [ActionName("getbyid")]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.SelectByID)]
        public async Task<IActionResult> GetById(int id)
        {
            var data = await ser.GetById(id, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }


        [HttpPost]
        [ActionName("insert")]
        [Authorization(PermissionTypeEnum.Insert)]
        public virtual async Task<IActionResult> Insert(ReturnedPurchaseInvoiceViewModel model)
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
        [Authorization(PermissionTypeEnum.Update, PermissionTypeEnum.UpdateOwn)]
        public virtual async Task<IActionResult> Edit(ReturnedPurchaseInvoiceViewModel model)
        {
            var result = await ser.Edit(model, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            return Ok(result);
        }

       
        [HttpPost]
        [Authorization(PermissionTypeEnum.Select)]
        public async Task<IActionResult> Search(ReturnedPurchaseInvoiceSearchModel model)
        {
            // Search is a POST so the search model is bound from the request body.
            SearchResponseViewModel res = await ser.Search(model, ClinicId, ClinicUserId);
            if (res == null)
            {
                return BadRequest();
            }
            return Ok(res);
        }


        [HttpDelete]
        [ActionName("delete")]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.Delete)]
        public virtual async Task<IActionResult> Delete(int id)
        {
            // A false result from the service is the only failure case here; true answers 200 with
            // no body.
            var result = await ser.Delete(id, this.ClinicId, this.ClinicUserId);
            if (!result)
            {
                return BadRequest();
            }
            return Ok();
        }
    }
}
