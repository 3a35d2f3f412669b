/*
 * Bookings of a patient with a doctor in a clinic room, with a status lookup and a status history.
 * The delete rules on the navigations decide what happens when a related row is deleted. A room,
 * patient, doctor or status cannot be deleted while a booking points at it. Deleting an operation
 * record only clears the booking's OperationRecordId and leaves the booking in place.
 */
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.PatientSection;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusModel.BookingSection
{
    public class Booking
    {
        public int BookingId { get; set; }
        public int ClinicId { get; set; }
        public int ClinicBranchId { get; set; }
        public int ClinicRoomId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public ClinicRoom ClinicRoom { get; set; }
        public int PatientId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public Patient Patient { get; set; }
        public int DoctorId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public Doctor Doctor { get; set; }
        public DateTime Date { get; set; }
        public int ReservationNumber { get; set; }
        public int BookingStatusId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public BookingStatus BookingStatus { get; set; }
        public int? OperationRecordId { get; set; }
        [DeleteBehavior(DeleteBehavior.SetNull)]
        public OperationRecord OperationRecord { get; set; }
        /// <summary>
        /// Every Booking built with new gets its own random Guid here, so code that creates one
        /// need not set it.
        /// </summary>
        public Guid ConfirmCode { get; set; } = Guid.NewGuid();
        public string Note { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }
    public class BookingStatusHistory
    {
        public int BookingStatusHistoryId { get; set; }
        public int ClinicId { get; set; }
        /// <summary>
        /// This required link has no DeleteBehavior attribute, so EF Core's default for required
        /// relations applies and deleting a booking cascades to its history rows, unlike the
        /// restricted links on Booking.
        /// </summary>
        public int BookingId { get; set; }
        public Booking Booking { get; set; }
        public int BookingStatusId { get; set; }
        public DateTime Date { get; set; }
        public string CreatedId { get; set; }
    }
    public class BookingStatus
    {
        public int BookingStatusId { get; set; }
        public string Name { get; set; }
    }
}
