/*
 * Books medical rep visits with a clinic's doctors. Inserts and edits go through Valid, which
 * checks that the rep, doctor, branch and optional room belong to the clinic.
 * GetAvailableTimeSlots and ValidateRepCanVisitDoctor both read the doctor's weekly windows from
 * DoctorRepVisitTime and the clinic's settings from MedicalRepVisitSettingsService.Settings, so
 * changing those rows changes which slots are offered and which visits are allowed. Search and
 * ReservedTime share Filter: Search pages the result and ReservedTime returns every match.
 */
using AutoMapper;
using ClinicModel.MedicalRepSection;
using HealthyPlusCore;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.MedicalRepSection;
using HealthyPlusModel.MedicalStaffSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.MedicalRepSection
{
    public interface IMedicalRepBookingService : IBaseBusinessService<MedicalRepBooking, MedicalRepBookingViewModel>
    {
        Task<SearchResponseViewModel> Search(MedicalRepBookingSearchModel model, int clinicId, string clinicUserId);
        Task<List<MedicalRepBookingViewModel>> ReservedTime(MedicalRepBookingSearchModel model, int clinicId, string clinicUserId);
        Task<List<DateTime>> GetAvailableTimeSlots(DateTime targetDate, int doctorId, int clinicId, int clinicBranchId);
        Task<RepVisitValidationViewModel> ValidateRepCanVisitDoctor(int? medicalRepId, string repPhone, int doctorId, DateTime date, int clinicId);
        Task<MedicalRepBookingViewModel> ChangeBookingStatus(int bookingStatusId, int bookingId, int clinicId, string clinicUserId);
        Task<int?> GenerateReservationNumber(int clinicRoomId, DateTime date, int clinicId);
    }

    public class MedicalRepBookingService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<MedicalRepBooking, MedicalRepBookingViewModel>(db, mapper), IMedicalRepBookingService
    {
        /// <summary>
        /// Returns null without writing when Valid fails; Edit does the same.
        /// </summary>
        public override async Task<MedicalRepBookingViewModel> Insert(MedicalRepBookingViewModel model, int clinicId, string clinicUserId) =>
            await Valid(model, clinicId) ? await base.Insert(model, clinicId, clinicUserId) : null;

        public override async Task<MedicalRepBookingViewModel> Edit(MedicalRepBookingViewModel model, int clinicId, string clinicUserId) =>
            await Valid(model, clinicId) ? await base.Edit(model, clinicId, clinicUserId) : null;

        public Task<SearchResponseViewModel> Search(MedicalRepBookingSearchModel model, int clinicId, string clinicUserId) => Page(Filter(model, clinicId), model);

        public async Task<List<MedicalRepBookingViewModel>> ReservedTime(MedicalRepBookingSearchModel model, int clinicId, string clinicUserId) =>
            mapper.Map<List<MedicalRepBookingViewModel>>(await Filter(model, clinicId).ToListAsync());

        /// <summary>
        /// Steps through each window on that weekday by the configured visit length, keeping a slot
        /// only if it ends within the window. Each existing booking, whatever its status, counts as
        /// a visit of the same length starting at its time. With a 09:00 to 10:00 window and 20
        /// minutes, the candidates are 09:00, 09:20 and 09:40. A booking at 09:10 overlaps the
        /// first two, so only 09:40 is returned.
        /// </summary>
        public async Task<List<DateTime>> GetAvailableTimeSlots(DateTime targetDate, int doctorId, int clinicId, int clinicBranchId)
        {
            var day = targetDate.Date;
            var length = TimeSpan.FromMinutes((await MedicalRepVisitSettingsService.Settings(db, clinicId)).VisitDurationMinutes);
            var booked = await Query(clinicId).Where(b => b.DoctorId == doctorId && b.ClinicBranchId == clinicBranchId && b.Date >= day && b.Date < day.AddDays(1)).Select(b => b.Date).ToListAsync();
            var slots = new List<DateTime>();
            foreach (var time in await db.Set<DoctorRepVisitTime>().Where(t => t.ClinicId == clinicId && t.DoctorId == doctorId && t.DayOfWeek == day.DayOfWeek).ToListAsync())
            {
                for (var start = day + time.StartTime; start + length <= day + time.EndTime; start += length)
                {
                    if (!booked.Any(b => b < start + length && start < b + length))
                        slots.Add(start);
                }
            }
            // Distinct drops a start that two overlapping windows both offer, and Order sorts the
            // slots in ascending order.
            return slots.Distinct().Order().ToList();
        }

        /// <summary>
        /// The rep is found by id when one is given, otherwise by phone; with neither, no rep is
        /// found. The checks run in order, and the first failure returns its reason.
        /// </summary>
        public async Task<RepVisitValidationViewModel> ValidateRepCanVisitDoctor(int? medicalRepId, string repPhone, int doctorId, DateTime date, int clinicId)
        {
            var rep = await db.Set<MedicalRep>().FirstOrDefaultAsync(r => r.ClinicId == clinicId
                && (medicalRepId != null ? r.MedicalRepId == medicalRepId : repPhone != null && r.Phone == repPhone));
            if (rep == null)
                return Refuse("The medical rep was not found.");
            if (!await db.Set<RepVisitDoctor>().AnyAsync(d => d.DoctorId == doctorId && d.ClinicId == clinicId))
                return Refuse("The doctor does not accept medical rep visits.");
            if (!await db.Set<DoctorRepVisitTime>().AnyAsync(t => t.DoctorId == doctorId && t.ClinicId == clinicId && t.DayOfWeek == date.DayOfWeek))
                return Refuse("The doctor does not receive medical reps on this day.");
            var settings = await MedicalRepVisitSettingsService.Settings(db, clinicId);
            var day = date.Date;
            // A limit of 0 or less turns the check off. Otherwise the date may be at most that
            // many days after today.
            if (settings.MaxAdvanceBookingDays > 0 && day > DateTime.Today.AddDays(settings.MaxAdvanceBookingDays))
                return Refuse("The date is further ahead than bookings may be made.");
            var visits = Query(clinicId).Where(b => b.MedicalRepId == rep.MedicalRepId && b.DoctorId == doctorId);
            // Weeks start on Sunday because Sunday is 0 in DayOfWeek, so a Wednesday steps back 3
            // days. Months start on the first day.
            var week = day.AddDays(-(int)day.DayOfWeek);
            var month = new DateTime(day.Year, day.Month, 1);
            foreach (var (limit, from, to, unit) in new[] { (settings.MaxVisitsPerDay, day, day.AddDays(1), "day"), (settings.MaxVisitsPerWeek, week, week.AddDays(7), "week"), (settings.MaxVisitsPerMonth, month, month.AddMonths(1), "month") })
            {
                // A limit of 0 or less is skipped. The count includes this rep's bookings with
                // this doctor in the window, whatever their status or branch. With
                // MaxVisitsPerWeek set to 2 and two bookings already that week, the visit is
                // refused.
                if (limit > 0 && await visits.CountAsync(b => b.Date >= from && b.Date < to) >= limit)
                    return Refuse($"The rep has reached the visits allowed to this doctor per {unit}.");
            }
            return new RepVisitValidationViewModel { CanVisit = true };
        }

        /// <summary>
        /// Sets the given status id without checking it and saves. Returns null when Find finds no
        /// booking.
        /// </summary>
        public async Task<MedicalRepBookingViewModel> ChangeBookingStatus(int bookingStatusId, int bookingId, int clinicId, string clinicUserId)
        {
            var booking = await Find(bookingId, clinicId);
            if (booking == null)
                return null;
            booking.BookingStatusId = bookingStatusId;
            await db.SaveChangesAsync();
            return mapper.Map<MedicalRepBookingViewModel>(booking);
        }

        /// <summary>
        /// The cast to int? makes MaxAsync return null on a day with no bookings instead of
        /// throwing, so the first number is 1. With 1, 2 and 5 already used in that room that day,
        /// the next number is 6.
        /// </summary>
        public async Task<int?> GenerateReservationNumber(int clinicRoomId, DateTime date, int clinicId) =>
            (await Query(clinicId).Where(b => b.ClinicRoomId == clinicRoomId && b.Date >= date.Date && b.Date < date.Date.AddDays(1)).MaxAsync(b => (int?)b.ReservationNumber) ?? 0) + 1;

        private IQueryable<MedicalRepBooking> Filter(MedicalRepBookingSearchModel model, int clinicId)
        {
            // FromDate loses its time and ToDate becomes the next midnight as an exclusive bound,
            // so both end days are included in full.
            var from = model.FromDate?.Date;
            var to = model.ToDate?.Date.AddDays(1);
            return Query(clinicId).Where(b => (model.MedicalRepId == null || b.MedicalRepId == model.MedicalRepId) && (model.DoctorId == null || b.DoctorId == model.DoctorId)
                && (model.ClinicBranchId == null || b.ClinicBranchId == model.ClinicBranchId) && (model.BookingStatusId == null || b.BookingStatusId == model.BookingStatusId)
                && (from == null || b.Date >= from) && (to == null || b.Date < to)).OrderBy(b => b.Date);
        }

        private static RepVisitValidationViewModel Refuse(string reason) => new() { Reason = reason };

        /// <summary>
        /// The rep, doctor and branch must each exist in this clinic. A room is optional but must
        /// belong to the clinic when given. Because &amp;&amp; stops at the first false, the
        /// remaining queries are skipped once a check fails.
        /// </summary>
        private async Task<bool> Valid(MedicalRepBookingViewModel model, int clinicId) =>
            await db.Set<MedicalRep>().AnyAsync(r => r.MedicalRepId == model.MedicalRepId && r.ClinicId == clinicId)
                && await db.Set<Doctor>().AnyAsync(d => d.DoctorId == model.DoctorId && d.ClinicId == clinicId)
                && await db.Set<ClinicBranch>().AnyAsync(b => b.ClinicBranchId == model.ClinicBranchId && b.ClinicId == clinicId)
                && (model.ClinicRoomId == null || await db.Set<ClinicRoom>().AnyAsync(r => r.ClinicRoomId == model.ClinicRoomId && r.ClinicId == clinicId));
    }
}
