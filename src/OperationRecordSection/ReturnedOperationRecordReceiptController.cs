/*
 * Serves the maximum returnable amount for an operation record receipt by calling the injected
 * service. Any exception is returned as a 400 whose body is its message.
 */
using ClinicService.OperationRecordSection;
using HealthyPlusModel.OperationRecordSection;
using ClinicModel.OperationRecordSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.OperationRecordSection
{
    public class ReturnedOperationRecordReceiptController : ApiBaseBusinessController<ReturnedOperationRecordReceipt, ReturnedOperationRecordReceiptViewModel, IReturnedOperationRecordReceiptService>
    {
        /// <summary>
        /// Unlike the other business controllers, this constructor has no explicit base() call,
        /// though the parameterless base constructor still runs.
        /// </summary>
        public ReturnedOperationRecordReceiptController(IReturnedOperationRecordReceiptService service)
        {
            this.ser = service;
        }

        [HttpGet("GetMaxReturnableAmount/{operationRecordReceiptId}")]
        public async Task<IActionResult> GetMaxReturnableAmount(int operationRecordReceiptId)
        {
            try
            {
                // Only ClinicId is passed here, not ClinicUserId. The action carries no
                // Authorization attribute.
                var result = await ser.GetMaxReturnableAmountByReceipt(operationRecordReceiptId, ClinicId);
                return Ok(result);
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }
    }
}
