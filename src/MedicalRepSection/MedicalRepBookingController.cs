/*
 * Serves medical rep bookings: searching them, listing reserved times, offering free slots,
 * checking whether a rep may visit a doctor, changing a booking's status and producing a
 * reservation number. Each action passes its inputs straight to IMedicalRepBookingService together
 * with the base controller's ClinicId, and most also pass ClinicUserId.
 */
using ClinicModel.MedicalRepSection;
using ClinicServer.Middlewares;
using ClinicService.MedicalRepSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.MedicalRepSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.MedicalRepSection
{
    public class MedicalRepBookingController : ApiBaseBusinessController<MedicalRepBooking, MedicalRepBookingViewModel, IMedicalRepBookingService>
    {
        public MedicalRepBookingController(IMedicalRepBookingService service)
        {
            ser = service;
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Retrieve)]
        public async Task<IActionResult> Search(MedicalRepBookingSearchModel model)
        {
            var result = await ser.Search(model, ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Retrieve)]
        public async Task<IActionResult> ReservedTime(MedicalRepBookingSearchModel model)
        {
            var result = await ser.ReservedTime(model, ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        [HttpGet]
        [Authorization(PermissionTypeEnum.Retrieve)]
        public async Task<IActionResult> GetAvailableTimeSlots(DateTime targetDate, int doctorId, int clinicBranchId)
        {
            // Unlike the other actions, a null result is not mapped to 400; whatever the service
            // returns is sent with 200. The branch comes from the query, while the clinic comes
            // from the base controller.
            var result = await ser.GetAvailableTimeSlots(targetDate, doctorId, ClinicId, clinicBranchId);
            return Ok(result);
        }

        [HttpGet]
        [Authorization(PermissionTypeEnum.Retrieve)]
        public async Task<IActionResult> ValidateRepCanVisitDoctor(int? medicalRepId, string repPhone, int doctorId,
            DateTime date)
        {
            // medicalRepId is nullable and repPhone is a plain string; both are forwarded as
            // given, so the service decides how the rep is identified.
            var result = await ser.ValidateRepCanVisitDoctor(medicalRepId, repPhone, doctorId, date, ClinicId);
            // Wrapping the value in an anonymous object produces a JSON body with a single result
            // property instead of a bare value.
            return Ok(new { result });
        }

        [HttpGet]
        [Authorization(PermissionTypeEnum.Add)]
        public async Task<IActionResult> ChangeBookingStatus(int bookingStatusId, int bookingId)
        {
            var result = await ser.ChangeBookingStatus(bookingStatusId, bookingId, ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        [HttpGet]
        [Authorization(PermissionTypeEnum.Retrieve)]
        public async Task<IActionResult> GenerateReservationNumber(int clinicRoomId, DateTime date)
        {
            // Only the room, the date and the clinic are passed here; ClinicUserId is not.
            var result = await ser.GenerateReservationNumber(clinicRoomId, date, ClinicId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }
    }
}
