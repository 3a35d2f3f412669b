/*
 * Entity Framework Core entity classes for medical-rep visits to a clinic's doctors. They record
 * which doctors receive reps and in which weekly windows, the reps and the promotional companies
 * they may belong to, bookings that tie one rep to one doctor on a date, and per-clinic visit
 * limits. Every entity carries a ClinicId, so rows can be scoped to one clinic. MedicalRepBooking
 * restricts deletes on both of its navigations, so a rep or doctor that still has bookings can't
 * be removed until those bookings are gone.
 */
using HealthyPlusModel.MedicalStaffSection;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusModel.MedicalRepSection
{
    /// <summary>
    /// One weekly window in which a doctor receives reps: StartTime and EndTime are times of day on
    /// DayOfWeek, and the doctor is reached through DoctorId.
    /// </summary>
    public class DoctorRepVisitTime
    {
        public int DoctorRepVisitTimeId { get; set; }
        public int ClinicId { get; set; }
        public int DoctorId { get; set; }
        public Doctor Doctor { get; set; }
        public DayOfWeek DayOfWeek { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
    }
    /// <summary>A doctor who receives medical reps: the row exists while the doctor accepts visits.</summary>
    public class RepVisitDoctor
    {
        public int RepVisitDoctorId { get; set; }
        public int ClinicId { get; set; }
        public int DoctorId { get; set; }
        public Doctor Doctor { get; set; }
    }
    public class MedicalRep
    {
        public int MedicalRepId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// Nullable, so a rep need not belong to a promotional company.
        /// </summary>
        public int? PromotionalCompanyId { get; set; }
        public PromotionalCompany PromotionalCompany { get; set; }
    }
    public class MedicalRepBooking
    {
        public int MedicalRepBookingId { get; set; }
        public int ClinicId { get; set; }
        public int ClinicBranchId { get; set; }
        /// <summary>
        /// Nullable, so a booking can be made without a room.
        /// </summary>
        public int? ClinicRoomId { get; set; }
        public int MedicalRepId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public MedicalRep MedicalRep { get; set; }
        public int DoctorId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public Doctor Doctor { get; set; }
        public DateTime Date { get; set; }
        public int? BookingStatusId { get; set; }
        public int ReservationNumber { get; set; }
        public string Note { get; set; }
    }
    public class MedicalRepVisitSettings
    {
        public int MedicalRepVisitSettingsId { get; set; }
        public int ClinicId { get; set; }
        /// <summary>
        /// The initializer gives a settings row created in code a 15-minute visit length unless
        /// another value is set.
        /// </summary>
        public int VisitDurationMinutes { get; set; } = 15;
        public int MaxVisitsPerDay { get; set; }
        public int MaxVisitsPerWeek { get; set; }
        public int MaxVisitsPerMonth { get; set; }
        public int MaxAdvanceBookingDays { get; set; }
    }
    public class PromotionalCompany
    {
        public int PromotionalCompanyId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
    }
}
