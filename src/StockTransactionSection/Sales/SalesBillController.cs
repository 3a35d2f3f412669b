/*
 * Exposes sales bills over HTTP on top of ApiBaseBusinessController, overriding its GetById,
 * Insert, Edit and Delete so that each call carries the inherited ClinicId and ClinicUserId into
 * ISalesBillService. Insert and Edit behave differently from the other actions. They catch any
 * exception and return a 400 problem response whose detail is the message chain flattened by
 * GetExceptionDetail. They also report a null service result as a 400 problem with a fixed
 * message. ReceiptReport has the service produce a file path and hands it to the injected
 * IFileHelper, which builds the download response.
 */
using ClinicModel.StockTransactionSection.Sales;
using ClinicServer.Middlewares;
using ClinicService.StockTransactionSection.Sales;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.StockTransactionSection.Sales;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using System.Web;
using ApiBaseBusinessController = ClinicServer.Controllers.ApiBaseBusinessController<
    HealthyPlusModel.StockTransactionSection.Sales.SalesBill,
    ClinicModel.StockTransactionSection.Sales.SalesBillViewModel,
    ClinicService.StockTransactionSection.Sales.ISalesBillService>;

namespace ClinicServer.Controllers.StockTransactionSection.Sales
{
    public class SalesBillController : ApiBaseBusinessController
    {
        #region Properties
        private readonly IFileHelper fileHelper;
        #endregion Properties
        public SalesBillController(
            ISalesBillService service,
            IFileHelper fileHelper)
        {
            this.fileHelper = fileHelper;
            // ser is declared by the base business controller, and every action reads it, so it
            // must be assigned here.
            ser = service;
        }

        /// <summary>
        /// Flattens an exception and every inner exception into one line, walking from the
        /// outermost to the innermost, skipping blank messages and dropping exact repeats. For
        /// example, an outer "Save failed" wrapping another "Save failed" that wraps "Timeout"
        /// gives "Save failed | Timeout". If no message in the chain has text, the result is an
        /// empty string.
        /// </summary>
        private static string GetExceptionDetail(Exception ex)
        {
            var parts = new List<string>();
            var current = ex;
            while (current != null)
            {
                if (!string.IsNullOrWhiteSpace(current.Message))
                {
                    parts.Add(current.Message);
                }

                current = current.InnerException;
            }

            return string.Join(" | ", parts.Distinct());
        }

        #region Post

        [HttpPost]
        [Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> Search(SalesBillSearchModel model)
        {
            var res = await ser.Search(model, ClinicId, ClinicUserId);
            if (res == null)
                return BadRequest();
            return Ok(res);
        }

        [HttpGet]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.PrintReceipt)]
        public async Task<IActionResult> ReceiptReport(int id)
        {
            // A null path means the service produced no report and is answered with a bare 400;
            // otherwise the file helper turns the path into the response.
            var filePath = await ser.ExportReceiptReport(id, ClinicId, ClinicUserId);
            if (filePath == null)
            {
                return BadRequest();
            }
            return await fileHelper.DownloadFileURL(filePath);
        }

        #endregion Post

        #region Put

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

        [HttpPost]
        [ActionName("insert")]
        [Authorization(PermissionTypeEnum.Add)]
        public override async Task<IActionResult> Insert(SalesBillViewModel model)
        {
            try
            {
                var res = await ser.Insert<dynamic>(model, ClinicId, ClinicUserId);
                // Problem yields a ProblemDetails body, so even a null result gives the client a
                // readable reason, unlike the bare BadRequest used by the other actions.
                if (res == null)
                    return Problem("Sales bill insert returned no data.", statusCode: 400, title: "Bad Request");
                return Ok(res);
            }
            catch (Exception ex)
            {
                // Any exception thrown by the service is caught and returned as 400 with the whole
                // message chain as detail, rather than propagating out of the action.
                return Problem(GetExceptionDetail(ex), statusCode: 400, title: "Sales bill insert failed");
            }
        }

        [HttpPut]
        [ActionName("edit")]
        [Authorization(PermissionTypeEnum.Edit, PermissionTypeEnum.EditReceipt)]
        public override async Task<IActionResult> Edit(SalesBillViewModel model)
        {
            try
            {
                var res = await ser.Edit<dynamic>(model, ClinicId, ClinicUserId);
                if (res == null)
                    return Problem("Sales bill edit returned no data.", statusCode: 400, title: "Bad Request");
                return Ok(res);
            }
            catch (Exception ex)
            {
                return Problem(GetExceptionDetail(ex), statusCode: 400, title: "Sales bill edit failed");
            }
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

        #endregion Put
    }
}
