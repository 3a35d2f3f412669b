/*
 * Links a booking to one unclaimed operation record for the same patient, clinic and day, and
 * writes the link through the shared database context. The method loads the booking and stops
 * early if it is absent or already linked. Otherwise it picks one record and saves its id on the
 * booking in a single save.
 */
using HealthyPlusModel;
using HealthyPlusModel.BookingSection;
using HealthyPlusModel.OperationRecordSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.BookingSection.Helper
{
    public interface IBookingHelper
    {
        Task<bool> AutoSetOperationRecordId(int bookingId, int clinicId);
    }

    public class BookingHelper(ClinicDbContext db) : IBookingHelper
    {
        /// <summary>Links the booking to the patient's operation record of the booking's day that no other booking holds, the booking's doctor first.</summary>
        public async Task<bool> AutoSetOperationRecordId(int bookingId, int clinicId)
        {
            var booking = await db.Set<Booking>().FirstOrDefaultAsync(b => b.BookingId == bookingId && b.ClinicId == clinicId);
            if (booking == null)
                return false;
            // A link that already exists is kept and counts as success, so calling again changes
            // nothing.
            if (booking.OperationRecordId != null)
                return true;
            // Records are matched from midnight of the booking's date up to, but not including,
            // the next midnight, so every time on that date counts.
            var day = booking.Date.Date;
            // This query is not run here. It becomes a subquery inside the record query below, and
            // it excludes records held by any booking in any clinic.
            var linked = db.Set<Booking>().Where(b => b.OperationRecordId != null).Select(b => b.OperationRecordId);
            var record = await db.Set<OperationRecord>()
                .Where(r => r.ClinicId == clinicId && r.PatientId == booking.PatientId && r.Date >= day && r.Date < day.AddDays(1)
                    && !linked.Contains(r.OperationRecordId))
                .OrderBy(r => r.DoctorId == booking.DoctorId ? 0 : 1).ThenBy(r => r.Date).FirstOrDefaultAsync();
            if (record == null)
                return false;
            booking.OperationRecordId = record.OperationRecordId;
            await db.SaveChangesAsync();
            return true;
        }
    }
}
