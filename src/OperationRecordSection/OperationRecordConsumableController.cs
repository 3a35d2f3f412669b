/*
 * Exposes HTTP endpoints for consumables recorded on operation records and for consumable sales
 * bills, scoping searches and bill writes to the caller's clinic and user ids. Operation-record
 * actions go through the inherited ser service, and sales-bill actions go through a separately
 * injected sales-bill service. Each price refresh comes in two forms. The single-id form returns a
 * bare 400 when the service returns false. The bulk form deduplicates the ids, refreshes them one
 * at a time, and reports each failure inside a 200 response instead of stopping.
 */
using ClinicModel.OperationRecordSection;
using ClinicModel.StockTransactionSection.Sales;
using ClinicServer.Middlewares;
using ClinicService.OperationRecordSection;
using ClinicService.StockTransactionSection.Sales;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.OperationRecordSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.OperationRecordSection
{
    public class OperationRecordConsumableController : ApiBaseBusinessController<OperationRecordConsumable, OperationRecordConsumableViewModel, IOperationRecordConsumableService>
    {
        /// <summary>
        /// Service used only by the sales-bill actions below, since the generic base type carries
        /// the operation-record service alone.
        /// </summary>
        private readonly ISalesBillConsumableService salesBillConsumableService;

        public OperationRecordConsumableController(IOperationRecordConsumableService service, ISalesBillConsumableService salesBillConsumableService)
        {
            // ser is the inherited service field that Search, UpdatePrices and the bulk refresh
            // call through.
            ser = service;
            this.salesBillConsumableService = salesBillConsumableService;
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> Search(OperationRecordConsumableSearchModel model)
        {
            // Only a null result becomes 400; an empty but non-null result still returns 200 with
            // that result.
            var searchResult = await ser.Search(model, ClinicId, ClinicUserId);
            if (searchResult == null)
            {
                return BadRequest();
            }
            return Ok(searchResult);
        }

        [HttpGet]
        [Route("{operationRecordId}")]
        [Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> UpdatePrices(int operationRecordId)
        {
            // A false result becomes 400 with no body. Exceptions are not caught here, unlike in
            // the bulk action, so they leave this method unhandled.
            var result = await ser.UpdatePrices(operationRecordId);
            if (result)
            {
                return Ok();
            }
            else
                return BadRequest();
        }

        [HttpPost]
        [Route("bulk-update")]
        [Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> BulkUpdatePrices([FromBody] List<int> operationRecordIds)
        {
            // A null or empty body counts as success with zero counts rather than 400, so callers
            // can post an empty list without a prior check.
            if (operationRecordIds == null || operationRecordIds.Count == 0)
            {
                return Ok(new
                {
                    success = true,
                    requested = 0,
                    updated = 0,
                    failed = Array.Empty<object>()
                });
            }

            var failed = new List<object>();
            var updated = 0;

            // Deduplicating means each record is refreshed once and requested counts distinct ids:
            // [5, 5, 7] gives requested 2.
            var distinctIds = operationRecordIds.Distinct().ToList();

            // Awaited sequentially, so records are refreshed one after another in first-seen order
            // rather than concurrently.
            foreach (var id in distinctIds)
            {
                // A try/catch per id keeps one failing record from aborting the rest. This method
                // does not undo records already refreshed when a later one fails.
                try
                {
                    var result = await ser.UpdatePrices(id);
                    if (result)
                    {
                        updated++;
                    }
                    else
                    {
                        failed.Add(new { operationRecordId = id, error = "update prices returned false" });
                    }
                }
                catch (Exception ex)
                {
                    // Only the exception message is sent back, keyed by the record id.
                    failed.Add(new { operationRecordId = id, error = ex.Message });
                }
            }

            // Each distinct id lands in exactly one bucket, so updated plus failed entries equals
            // requested. For example, with [5, 5, 7] where 7 throws, the response has requested 2,
            // updated 1, one failure entry, and success false.
            return Ok(new
            {
                success = failed.Count == 0,
                requested = distinctIds.Count,
                updated,
                failed
            });
        }

        [HttpPost]
        [Route("InsertSalesBill")]
        [Authorization(PermissionTypeEnum.Add)]
        public async Task<IActionResult> InsertSalesBill(SalesBillConsumableViewModel model)
        {
            // A null result from the sales-bill service becomes 400; otherwise the created result
            // is returned with 200.
            var result = await salesBillConsumableService.Insert(model, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            return Ok(result);
        }

        [HttpPut]
        [Route("EditSalesBill")]
        [Authorization(PermissionTypeEnum.Edit, PermissionTypeEnum.FullDelete)]
        public async Task<IActionResult> EditSalesBill(SalesBillConsumableViewModel model)
        {
            // Same null-to-400 mapping as InsertSalesBill, using the edited model.
            var result = await salesBillConsumableService.Edit(model, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            return Ok(result);
        }

        [HttpDelete]
        [Route("DeleteSalesBill/{id}")]
        [Authorization(PermissionTypeEnum.Delete)]
        public async Task<IActionResult> DeleteSalesBill(int id)
        {
            // The delete result is a bool: true gives an empty 200 and false gives 400.
            var result = await salesBillConsumableService.Delete(id, ClinicId, ClinicUserId);
            if (result)
            {
                return Ok();
            }
            else
                return BadRequest();
        }

        [HttpGet]
        [Route("UpdateSalesBillPrices/{salesBillId}")]
        [Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> UpdateSalesBillPrices(int salesBillId)
        {
            // Single sales-bill counterpart of UpdatePrices: false becomes 400 and exceptions are
            // not caught here.
            var result = await salesBillConsumableService.UpdatePrices(salesBillId);
            if (result)
            {
                return Ok();
            }
            else
                return BadRequest();
        }

        [HttpPost]
        [Route("bulk-update-sales-bill")]
        [Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> BulkUpdateSalesBillPrices([FromBody] List<int> salesBillIds)
        {
            if (salesBillIds == null || salesBillIds.Count == 0)
            {
                return Ok(new
                {
                    success = true,
                    requested = 0,
                    updated = 0,
                    failed = Array.Empty<object>()
                });
            }

            var failed = new List<object>();
            var updated = 0;

            // Same deduplicated, sequential, per-id failure capture as BulkUpdatePrices, but
            // failures are keyed by salesBillId.
            foreach (var id in salesBillIds.Distinct())
            {
                try
                {
                    var result = await salesBillConsumableService.UpdatePrices(id);
                    if (result)
                    {
                        updated++;
                    }
                    else
                    {
                        failed.Add(new { salesBillId = id, error = "update prices returned false" });
                    }
                }
                catch (Exception ex)
                {
                    failed.Add(new { salesBillId = id, error = ex.Message });
                }
            }

            // Distinct is run again over the input, which yields the same count as the set the
            // loop walked.
            return Ok(new
            {
                success = failed.Count == 0,
                requested = salesBillIds.Distinct().Count(),
                updated,
                failed
            });
        }
    }
}
