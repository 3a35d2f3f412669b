/*
 * Covers the medical rep workflow: reps and their promotional companies, rep bookings with a
 * doctor, each doctor's visit windows, and the visit settings. RepVisitDoctorViewModel bundles a
 * doctor's acceptance flag with the doctor's time windows. RepVisitValidationViewModel returns a
 * yes or no with a reason, and each search model adds optional filters to BaseSearchModel.
 */
using HealthyPlusCore.Models;

namespace ClinicModel.MedicalRepSection
{
    public class DoctorRepVisitTimeViewModel
    {
        public int DoctorRepVisitTimeId { get; set; }
        public int DoctorId { get; set; }
        /// <summary>
        /// Uses System.DayOfWeek, where Sunday is 0 and Saturday is 6. StartTime and EndTime are
        /// TimeSpan values, and nothing here checks that StartTime comes before EndTime.
        /// </summary>
        public DayOfWeek DayOfWeek { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
    }
    public class RepVisitDoctorViewModel
    {
        public int DoctorId { get; set; }
        public string Name { get; set; }
        public bool AcceptsRepVisits { get; set; }
        public List<DoctorRepVisitTimeViewModel> Times { get; set; }
    }
    public class RepVisitValidationViewModel
    {
        public bool CanVisit { get; set; }
        public string Reason { get; set; }
    }
    public class MedicalRepBookingSearchModel : BaseSearchModel
    {
        public int? MedicalRepId { get; set; }
        public int? DoctorId { get; set; }
        public int? ClinicBranchId { get; set; }
        public int? BookingStatusId { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
    }
    public class MedicalRepBookingViewModel
    {
        public int MedicalRepBookingId { get; set; }
        public int ClinicBranchId { get; set; }
        /// <summary>
        /// Room and status are nullable here, unlike in BookingViewModel, where both are required.
        /// </summary>
        public int? ClinicRoomId { get; set; }
        public int MedicalRepId { get; set; }
        public int DoctorId { get; set; }
        public DateTime Date { get; set; }
        public int? BookingStatusId { get; set; }
        public int ReservationNumber { get; set; }
        public string Note { get; set; }
    }
    public class MedicalRepSearchModel : BaseSearchModel
    {
        public string Term { get; set; }
        public int? PromotionalCompanyId { get; set; }
    }
    public class MedicalRepViewModel
    {
        public int MedicalRepId { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public int? PromotionalCompanyId { get; set; }
    }
    public class MedicalRepVisitSettingsViewModel
    {
        public int MedicalRepVisitSettingsId { get; set; }
        /// <summary>
        /// The duration and every limit are plain ints, and this type applies no range checks to
        /// them.
        /// </summary>
        public int VisitDurationMinutes { get; set; }
        public int MaxVisitsPerDay { get; set; }
        public int MaxVisitsPerWeek { get; set; }
        public int MaxVisitsPerMonth { get; set; }
        public int MaxAdvanceBookingDays { get; set; }
    }
    public class PromotionalCompanySearchModel : BaseSearchModel
    {
        public string Term { get; set; }
    }
    public class PromotionalCompanyViewModel
    {
        public int PromotionalCompanyId { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
    }
}
