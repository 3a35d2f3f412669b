/*
 * Serves purchase invoices over HTTP by overriding the base controller's get-by-id, insert, edit
 * and delete actions, and adds a search action. Every override forwards the caller's ClinicId and
 * ClinicUserId to the purchase invoice service with each call. Each action awaits a single service
 * call and answers 400 Bad Request on null or false, otherwise 200 OK.
 */
using ClinicModel.StockTransactionSection.Invoice;
using ClinicServer.Middlewares;
using HealthyPlusCore.Models;
using Microsoft.AspNetCore.Mvc;
using HealthyPlusModel.StockTransactionSection.Invoice;
using ClinicService.StockTransactionSection.Invoice;
using HealthyPlusCore.Enums.Table;

namespace ClinicServer.Controllers.StockTransactionSection.Invoice
{
    /// <summary>
    /// The generic base ties PurchaseInvoice, PurchaseInvoiceViewModel and IPurchaseInvoiceService
    /// together; ser is inherited from it.
    /// </summary>
    public class PurchaseInvoiceController: ApiBaseBusinessController<PurchaseInvoice, PurchaseInvoiceViewModel, IPurchaseInvoiceService>
    {
        public PurchaseInvoiceController(IPurchaseInvoiceService service)
        {
            this.ser = service;
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Select)]
        public async Task<IActionResult> Search(PurchaseInvoiceSearchModel model)
        {
            SearchResponseViewModel res = await ser.Search(model, ClinicId, ClinicUserId);
            if (res == null)
            {
                return BadRequest();
            }
            return Ok(res);
        }


        [HttpGet]
        [ActionName("getbyid")]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.SelectByID)]
        public override async Task<IActionResult> GetById(int id)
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
        public override async Task<IActionResult> Insert(PurchaseInvoiceViewModel model)
        {
            // The service's return value is both the success test and the response body.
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
        public  override async Task<IActionResult> Edit(PurchaseInvoiceViewModel model)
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
        public  override async Task<IActionResult> Delete(int id)
        {
            // Delete returns a bool, so failure is signalled by false instead of null, and success
            // answers 200 with an empty body.
            var result = await ser.Delete(id, ClinicId, ClinicUserId);
            if (!result)
            {
                return BadRequest();
            }
            return Ok();
        }

      

    }
}
