/*
 * Exposes HTTP endpoints for operation records by passing each request to one of three services
 * and turning the result into an HTTP response. The inherited service ser handles record
 * insertion, search, payment lookups, refunds and printable exports. The scheduled-message service
 * handles follow-up message scheduling, and the template service handles follow-up templates.
 * Every service call receives the inherited ClinicId and ClinicUserId, so callers never send them.
 * Export actions get back a file path that the file helper turns into the download response, and a
 * null or false service result becomes a 400, with only some actions also catching exceptions.
 */
using ClinicModel.OperationRecordSection;
using ClinicModel.DoctorsPaymentSection;
using ClinicServer.Middlewares;
using ClinicService.OperationRecordSection;
using ClinicService.OperationRecordSection.Prescription;
using Microsoft.AspNetCore.Mvc;
using HealthyPlusCore.Enums.Table;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.OperationSection;

namespace ClinicServer.Controllers.OperationRecordSection
{
    /// <summary>
    /// Besides the inherited ser service, this controller keeps a file helper and two follow-up
    /// message services of its own, all injected through the constructor.
    /// </summary>
    public class OperationRecordController : ApiBaseBusinessController<OperationRecord, OperationRecordViewModel, IOperationRecordService>
    {
        /// <summary>
        /// Used only by the export actions, to turn a file path built by a service into a download
        /// response.
        /// </summary>
        private readonly IFileHelper fileHelper;
        /// <summary>
        /// Backs ScheduleFollowUpMessage and the two ScheduledFollowUpMessage routes (cancel and
        /// active lookup).
        /// </summary>
        private readonly IOperationRecordScheduledMessageService scheduledMessageService;
        /// <summary>
        /// Backs the four FollowUpTemplate routes: lookup by operation, insert, edit and delete.
        /// </summary>
        private readonly IOperationFollowUpMessageTemplateService followUpTemplateService;

        public OperationRecordController(
            IOperationRecordService service,
            IFileHelper fileHelper,
            IOperationRecordScheduledMessageService scheduledMessageService,
            IOperationFollowUpMessageTemplateService followUpTemplateService)
        {
            this.fileHelper = fileHelper;
            this.scheduledMessageService = scheduledMessageService;
            this.followUpTemplateService = followUpTemplateService;
            // ser is not declared in this class, so it comes from the base controller, and every
            // ser call below depends on this assignment.
            ser = service;
        }

        /// <summary>
        /// Bulk insert where the service reports success as a bool, so a false result and a thrown
        /// exception both end as 400 problem responses, with different titles.
        /// </summary>
        [HttpPost]
        [Authorization(PermissionTypeEnum.Insert)]
        public async Task<IActionResult> InsertList(List<OperationRecordViewModel> list)
        {
            try
            {
                if (!await ser.InsertList(list, ClinicId, ClinicUserId))
                    return Problem("Operation record insert list failed.", statusCode: 400, title: "Bad Request");

                return Ok();
            }
            catch (Exception ex)
            {
                // Only one level of inner exception is appended: an outer message "A" wrapping "B"
                // yields "A | Inner: B", and any deeper inner exceptions are dropped.
                var message = ex.InnerException != null ? $"{ex.Message} | Inner: {ex.InnerException.Message}" : ex.Message;
                return Problem(message, statusCode: 400, title: "Operation record insert list failed");
            }
        }

        /// <summary>
        /// Search and SearchTotal take the same search model and differ only in the service method
        /// called; unlike InsertList, their catch blocks report ex.Message alone, without the inner
        /// exception.
        /// </summary>
        [HttpPost]
        [Authorization(PermissionTypeEnum.Search)]
        public async Task<IActionResult> Search(OperationRecordSearchModel model)
        {
            try
            {
                var response = await ser.Search(model, ClinicId, ClinicUserId);
                // Null is treated as a failure rather than as an empty result, so only a non-null
                // result, even an empty one, reaches Ok.
                if (response == null)
                    return Problem("Operation record search returned no data.", statusCode: 400, title: "Bad Request");
                return Ok(response);
            }
            catch (Exception ex)
            {
                return Problem(ex.Message, statusCode: 400, title: "Operation record search failed");
            }
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Search)]
        public async Task<IActionResult> SearchTotal(OperationRecordSearchModel model)
        {
            try
            {
                var result = await ser.SearchTotal(model, ClinicId, ClinicUserId);
                if (result == null)
                    return Problem("Operation record search total returned no data.", statusCode: 400, title: "Bad Request");
                return Ok(result);
            }
            catch (Exception ex)
            {
                return Problem(ex.Message, statusCode: 400, title: "Operation record search total failed");
            }
        }

        /// <summary>
        /// Sets the record's doctor-case flag from query parameters on a GET, and the Authorization
        /// attribute lists both the Update and Other6 permission types.
        /// </summary>
        [HttpGet]
        [Authorization(PermissionTypeEnum.Update, PermissionTypeEnum.Other6)]
        public async Task<IActionResult> ChangeIsDoctorCase(int operationRecordId, bool isDoctorCase)
        {
            // Only whether the service result is null matters; the returned value itself is not
            // sent to the caller.
            if (await ser.ChangeIsDoctorCase(operationRecordId, isDoctorCase, ClinicId, ClinicUserId) == null)
                return BadRequest();

            return Ok();
        }

        /// <summary>
        /// The report language is fixed to "ar" here, unlike the prescription Print endpoint, which
        /// reads lang from the query string.
        /// </summary>
        [HttpPost]
        [Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> OperationRecordReport(OperationRecordSearchModel model)
        {
            var filePath = await ser.ExportOperationRecordReport(model, ClinicId, ClinicUserId, "ar");
            if (filePath == null)
                return BadRequest();

            // A null path has already returned 400 by this point, so the file helper is only ever
            // called with the path the service produced.
            return await fileHelper.DownloadFileURL(filePath);
        }

        /// <summary>
        /// ExportLabel, ExportReceipt and ExportTicket share one pattern: the record id comes from
        /// the route segment, the service renders the file, and each action requires a different
        /// permission type (Update1, Update5, Update4).
        /// </summary>
        [HttpGet]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.Update1)]
        public async Task<IActionResult> ExportLabel(int id)
        {
            var filePath = await ser.PrintOperationRecordLabel(id, ClinicId, ClinicUserId);
            if (filePath == null)
                return BadRequest();

            return await fileHelper.DownloadFileURL(filePath);
        }

        [HttpGet]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.Update5)]
        public async Task<IActionResult> ExportReceipt(int id)
        {
            var filePath = await ser.PrintOperationRecordReceipt(id, ClinicId, ClinicUserId);
            if (filePath == null)
                return BadRequest();

            return await fileHelper.DownloadFileURL(filePath);
        }

        [HttpGet]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.Update4)]
        public async Task<IActionResult> ExportTicket(int id)
        {
            var filePath = await ser.PrintOperationRecordTicket(id, ClinicId, ClinicUserId);
            if (filePath == null)
                return BadRequest();

            return await fileHelper.DownloadFileURL(filePath);
        }

        /// <summary>
        /// Returns the service's payment data for the record id in the route; null becomes a 400
        /// with no body.
        /// </summary>
        [HttpGet]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.View2)]
        public async Task<IActionResult> GetPaymentsOfOperationRecord(int id)
        {
            var result = await ser.GetPaymentsOfOperationRecord(id, ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        /// <summary>
        /// A null result gets a problem response with a title only, while an exception adds its
        /// message plus one level of inner exception message as the detail.
        /// </summary>
        [HttpPost]
        [Authorization(PermissionTypeEnum.Other3)]
        public async Task<IActionResult> RefundFullProcedure(RefundFullProcedureModel model)
        {
            try
            {
                var result = await ser.RefundFullProcedure(model, ClinicId, ClinicUserId);
                if (result == null)
                    return Problem(statusCode: 400, title: "RefundFullProcedure failed.");

                return Ok(result);
            }
            catch (Exception ex)
            {
                var message = ex.InnerException != null ? $"{ex.Message} | Inner: {ex.InnerException.Message}" : ex.Message;
                return Problem(message, statusCode: 400, title: "RefundFullProcedure failed.");
            }
        }

        /// <summary>
        /// Takes the record id from the route and returns the service result, with null mapped to
        /// 400; it requires the same Update and Other6 pair as ChangeIsDoctorCase.
        /// </summary>
        [HttpGet]
        [Route("{operationRecordId}")]
        [Authorization(PermissionTypeEnum.Update, PermissionTypeEnum.Other6)]
        public async Task<IActionResult> FixPaymentAllocation(int operationRecordId)
        {
            var result = await ser.FixPaymentAllocation(operationRecordId, ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        /// <summary>
        /// The follow-up routes set their own templates in the HTTP attributes, and all of them
        /// except the two read-only lookups require the Other5 permission type.
        /// </summary>
        [HttpPost("ScheduleFollowUpMessage")]
        [Authorization(PermissionTypeEnum.Other5)]
        public async Task<IActionResult> ScheduleFollowUpMessage(ScheduleOperationFollowUpMessageModel model)
        {
            var result = await scheduledMessageService.Schedule(model, ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        /// <summary>
        /// Cancel uses POST with the message id in the path, and a false result from the service
        /// becomes a 400.
        /// </summary>
        [HttpPost("ScheduledFollowUpMessage/Cancel/{id}")]
        [Authorization(PermissionTypeEnum.Other5)]
        public async Task<IActionResult> CancelScheduledFollowUpMessage(int id)
        {
            if (!await scheduledMessageService.Cancel(id, ClinicId, ClinicUserId))
                return BadRequest();
            return Ok();
        }

        /// <summary>
        /// There is no null check here, so whatever the service returns is passed to Ok and this
        /// route never answers 400 on its own.
        /// </summary>
        [HttpGet("ScheduledFollowUpMessage/Active/{operationRecordId}")]
        [Authorization(PermissionTypeEnum.Search)]
        public async Task<IActionResult> GetScheduledFollowUpMessage(int operationRecordId)
        {
            var result = await scheduledMessageService.GetActiveForOperationRecord(operationRecordId, ClinicId, ClinicUserId);
            return Ok(result);
        }

        /// <summary>
        /// Like the active-message lookup, the template list is returned without a null check.
        /// </summary>
        [HttpGet("FollowUpTemplate/ForOperation/{operationId}")]
        [Authorization(PermissionTypeEnum.Search)]
        public async Task<IActionResult> GetFollowUpTemplatesForOperation(int operationId)
        {
            var result = await followUpTemplateService.GetForOperation(operationId, ClinicId, ClinicUserId);
            return Ok(result);
        }

        [HttpPost("FollowUpTemplate/Insert")]
        [Authorization(PermissionTypeEnum.Other5)]
        public async Task<IActionResult> InsertFollowUpTemplate(OperationFollowUpMessageTemplateViewModel model)
        {
            var result = await followUpTemplateService.Insert(model, ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        /// <summary>
        /// Edit is mapped to PUT and returns the service's result as the body, with null mapped to
        /// 400.
        /// </summary>
        [HttpPut("FollowUpTemplate/Edit")]
        [Authorization(PermissionTypeEnum.Other5)]
        public async Task<IActionResult> EditFollowUpTemplate(OperationFollowUpMessageTemplateViewModel model)
        {
            var result = await followUpTemplateService.Edit(model, ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        /// <summary>
        /// Delete maps to HTTP DELETE and, like Cancel, reports only success or failure, with no
        /// body.
        /// </summary>
        [HttpDelete("FollowUpTemplate/Delete/{id}")]
        [Authorization(PermissionTypeEnum.Other5)]
        public async Task<IActionResult> DeleteFollowUpTemplate(int id)
        {
            if (!await followUpTemplateService.Delete(id, ClinicId, ClinicUserId))
                return BadRequest();
            return Ok();
        }
    }
}
