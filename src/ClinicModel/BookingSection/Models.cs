/*
 * Defines the booking filter and the shape of one booking. The search model adds optional criteria
 * on top of BaseSearchModel, and the view model carries the required keys of a single booking.
 */
using HealthyPlusCore.Models;

namespace ClinicModel.BookingSection
{
    public class BookingSearchModel : BaseSearchModel
    {
        public int? PatientId { get; set; }
        public int? DoctorId { get; set; }
        public int? ClinicRoomId { get; set; }
        public int? ClinicBranchId { get; set; }
        public int? BookingStatusId { get; set; }
        /// <summary>
        /// FromDate and ToDate are separate nullable bounds, so either end of the range can be left
        /// unset.
        /// </summary>
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
    }
    public class BookingViewModel
    {
        public int BookingId { get; set; }
        public int ClinicBranchId { get; set; }
        public int ClinicRoomId { get; set; }
        public int PatientId { get; set; }
        public int DoctorId { get; set; }
        public DateTime Date { get; set; }
        public int ReservationNumber { get; set; }
        public int BookingStatusId { get; set; }
        public int? OperationRecordId { get; set; }
        public string Note { get; set; }
    }
}
