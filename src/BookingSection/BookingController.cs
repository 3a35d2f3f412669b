/*
 * Exposes booking endpoints that pass each request to the booking service, together with the
 * ClinicId and ClinicUserId from the base controller, and turn the result into an HTTP response.
 * Search and report actions replace a null result with a zero total and an empty array, so clients
 * always get the same shape. Reservation-number actions generate or check a number for a clinic
 * room on a date. Status, link-removal and message actions map a failed outcome to a 400, while
 * Confirm needs no authentication.
 */
using ClinicModel.BookingSection;
using ClinicModel.ManagementReportSection;
using ClinicServer.Middlewares;
using ClinicService.BookingSection;
using ClinicService.BookingSection.Helper;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.BookingSection;
using HealthyPlusModel.BookingSection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.BookingSection
{
    /// <summary>
    /// The helper is held separately because only AutoSetOperationRecordId uses it. Every other
    /// action goes through the base class's ser service.
    /// </summary>
    public class BookingController(IBookingService service, IBookingHelper helper) : ApiBaseBusinessController<Booking, BookingViewModel, IBookingService>(service)
    {
        private readonly IBookingHelper helper = helper;

        [HttpPost]
        [Authorization(PermissionTypeEnum.Read)]
        public async Task<IActionResult> Search(BookingSearchModel model)
        {
            var result = await ser.Search(model, ClinicId, ClinicUserId);

            // A null result becomes an empty page rather than an error, so the client can read
            // total and data without null checks.
            if (result is null)
                return Ok(new { total = 0, data = Array.Empty<object>() });

            // Data can still be null when a result exists, so it also falls back to an empty
            // array.
            return Ok(new { total = result.Total, data = result.Data ?? Array.Empty<object>() });
        }

        [HttpGet]
        [Authorization(PermissionTypeEnum.Create, PermissionTypeEnum.Update, PermissionTypeEnum.GenerateReservationNumberSystem)]
        public async Task<IActionResult> GenerateReservationNumber(int clinicRoomId, DateTime date)
        {
            var reservationNumber = await this.ser.GenerateReservationNumber(clinicRoomId, date, ClinicId);

            // A null number becomes a bare 400 with no body.
            if (reservationNumber is null)
                return BadRequest();

            return Ok(reservationNumber);
        }

        [HttpGet]
        [Authorization(PermissionTypeEnum.Create, PermissionTypeEnum.Update, PermissionTypeEnum.GenerateReservationNumberSystem)]
        public async Task<IActionResult> ValidateReservationNumber(int clinicRoomId, DateTime date, int reservationNumber, int? bookingId = null)
        {
            // The optional bookingId is passed on as it is. The answer is wrapped as { available }
            // rather than sent as a bare boolean.
            var available = await this.ser.IsReservationNumberAvailable(bookingId, clinicRoomId, date, reservationNumber, ClinicId);

            return Ok(new { available });
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Read)]
        public async Task<IActionResult> ReservedTime(BookingSearchModel model)
        {
            var result = await this.ser.ReservedTime(model, ClinicId, ClinicUserId);

            // Unlike Search, an empty reserved-time result is a plain empty array, not a
            // total/data object.
            if (result == null)
                return Ok(Array.Empty<object>());

            return Ok(result);
        }

        [HttpPost]
        [ActionName("statusdurationreport")]
        [Authorization(PermissionTypeEnum.Read)]
        public async Task<IActionResult> StatusDurationReport(BookingSearchModel model)
        {
            var result = await ser.StatusDurationReport(model, ClinicId, ClinicUserId);

            if (result is null)
                return Ok(new { total = 0, data = Array.Empty<object>() });

            // Only this report adds meta, and it is passed through unchanged even when null.
            return Ok(new { total = result.Total, data = result.Data ?? Array.Empty<object>(), meta = result.Meta });
        }

        [HttpPost]
        [ActionName("donewithoutoperationreport")]
        [Authorization(PermissionTypeEnum.Read)]
        public async Task<IActionResult> DoneWithoutOperationReport(BookingSearchModel model)
        {
            var result = await ser.DoneWithoutOperationReport(model, ClinicId, ClinicUserId);

            if (result is null)
                return Ok(new { total = 0, data = Array.Empty<object>() });

            return Ok(new { total = result.Total, data = result.Data ?? Array.Empty<object>() });
        }

        [HttpPost]
        [ActionName("senddonewithoutoperationreportwhatsapp")]
        [Authorization(PermissionTypeEnum.Read)]
        public async Task<IActionResult> SendDoneWithoutOperationReportWhatsApp(BookingSearchModel model)
        {
            var result = await ser.SendDoneWithoutOperationReportWhatsApp(model, ClinicId, ClinicUserId);

            // A 400 is returned only when the send failed and nothing was sent. A partial failure,
            // such as Success false with SentCount 3, still returns 200 with the same result body.
            if (!result.Success && result.SentCount == 0)
                return BadRequest(result);

            return Ok(result);
        }

        [HttpGet]
        [Authorization(PermissionTypeEnum.Update, PermissionTypeEnum.GenerateReservationNumberSystem)]
        public async Task<IActionResult> ChangeBookingStatus(int bookingStatusId, int bookingId)
        {
            var result = await ser.ChangeBookingStatus(bookingStatusId, bookingId, ClinicId, ClinicUserId);

            // A null result becomes a bare 400; otherwise the service's result is returned as it
            // is.
            if (result == null)
                return BadRequest();

            return Ok(result);
        }

        [HttpGet]
        [Route("{bookingOperationId}")]
        [Authorization(PermissionTypeEnum.RemoveLink)]
        public async Task<IActionResult> RemoveLinkWithOperationRecord(int bookingOperationId)
        {
            var flag = await ser.RemoveLinkWithOperationRecord(bookingOperationId, ClinicId, ClinicUserId);

            // A false result becomes a 400; true is echoed back as the body.
            if (!flag)
                return BadRequest();

            return Ok(flag);
        }

        [HttpGet]
        [Route("{bookingId}")]
        public async Task<IActionResult> AutoSetOperationRecordId(int bookingId)
        {
            // The helper's return value is discarded. The booking is then reloaded so the response
            // reflects whatever the helper changed.
            _ = await this.helper.AutoSetOperationRecordId(bookingId, ClinicId);

            var result = await this.ser.GetById(bookingId, ClinicId, ClinicUserId);

            return Ok(result);
        }

        [HttpGet]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.SendBookingConfirmMessage)]
        public async Task<IActionResult> SendBookingConfirmMessage(int id)
        {
            // Any exception from the service becomes a 400 that carries only its message, so the
            // caller gets either true or an error object.
            try
            {
                await ser.SendBookingConfirmMessageOrThrow(id, ClinicId, ClinicUserId);
                return Ok(true);
            }
            catch (Exception ex)
            {
                return BadRequest(new { error = ex.Message });
            }
        }

        [HttpGet]
        [Route("{date}")]
        [Authorization(PermissionTypeEnum.SendBookingConfirmMessage)]
        public async Task<IActionResult> SendBookingConfirmMessageList(DateTime date)
        {
            // The false argument is passed to the service unchanged, and the list result is
            // returned even when empty.
            var result = await ser.SendBookingConfirmMessage(date, ClinicId, ClinicUserId, false);

            return Ok(result);
        }

        [HttpGet]
        [Route("{id}")]
        [AllowAnonymous]
        public async Task<IActionResult> Confirm(string id)
        {
            var result = await ser.Confirm(id);

            // The id is a string here, unlike the int ids elsewhere. Failure gives a 400, and
            // success returns a fixed Arabic confirmation text.
            if (!result)
                return BadRequest();

            return Ok("تم تأكيد الحجز الخاص بكم ... نحن في انتظارك في الموعد");
        }
    }
}
