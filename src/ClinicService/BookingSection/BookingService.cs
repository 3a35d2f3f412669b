using AutoMapper;
using ClinicModel.BookingSection;
using ClinicModel.ManagementReportSection;
using DraleTecCommonHelper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.BookingSection;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.PatientSection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace ClinicService.BookingSection
{
    public interface IBookingService : IBaseBusinessService<Booking, BookingViewModel>
    {
        Task<SearchResponseViewModel> Search(BookingSearchModel model, int clinicId, string clinicUserId);
        Task<int?> GenerateReservationNumber(int clinicRoomId, DateTime date, int clinicId);
        Task<bool> IsReservationNumberAvailable(int? bookingId, int clinicRoomId, DateTime date, int reservationNumber, int clinicId);
        Task<List<BookingViewModel>> ReservedTime(BookingSearchModel model, int clinicId, string clinicUserId);
        Task<ReportResponseViewModel> StatusDurationReport(BookingSearchModel model, int clinicId, string clinicUserId);
        Task<SearchResponseViewModel> DoneWithoutOperationReport(BookingSearchModel model, int clinicId, string clinicUserId);
        Task<WhatsAppSendResultViewModel> SendDoneWithoutOperationReportWhatsApp(BookingSearchModel model, int clinicId, string clinicUserId);
        Task<BookingViewModel> ChangeBookingStatus(int bookingStatusId, int bookingId, int clinicId, string clinicUserId);
        Task<bool> RemoveLinkWithOperationRecord(int bookingId, int clinicId, string clinicUserId);
        Task SendBookingConfirmMessageOrThrow(int id, int clinicId, string clinicUserId);
        Task<WhatsAppSendResultViewModel> SendBookingConfirmMessage(DateTime date, int clinicId, string clinicUserId, bool throwOnError);
        Task<bool> Confirm(string id);
    }

    public class BookingService(ClinicDbContext db, IMapper mapper, IMessageHelper messageHelper, IConfiguration configuration)
        : BaseBusinessService<Booking, BookingViewModel>(db, mapper), IBookingService
    {
        private record DoneRow(int BookingId, DateTime Date, int ReservationNumber, int PatientId, string PatientName, string Mobile, int DoctorId, string DoctorName, string DoctorMobile, string ClinicRoomName);

        public override async Task<BookingViewModel> Insert(BookingViewModel model, int clinicId, string clinicUserId)
        {
            model.BookingId = 0;
            if (model.BookingStatusId == 0)
                model.BookingStatusId = (int)BookingStatusEnum.Booked;
            if (model.ReservationNumber == 0)
                model.ReservationNumber = await GenerateReservationNumber(model.ClinicRoomId, model.Date, clinicId) ?? 0;
            if (!await Valid(model, clinicId))
                return null;
            var result = await base.Insert(model, clinicId, clinicUserId);
            await AddStatus(result.BookingId, result.BookingStatusId, clinicId, clinicUserId);
            return result;
        }

        public override async Task<BookingViewModel> Edit(BookingViewModel model, int clinicId, string clinicUserId)
        {
            var status = await Query(clinicId).Where(b => b.BookingId == model.BookingId).Select(b => (int?)b.BookingStatusId).FirstOrDefaultAsync();
            if (status == null || !await Valid(model, clinicId))
                return null;
            var result = await base.Edit(model, clinicId, clinicUserId);
            if (result.BookingStatusId != status)
                await AddStatus(result.BookingId, result.BookingStatusId, clinicId, clinicUserId);
            return result;
        }

        public async Task<SearchResponseViewModel> Search(BookingSearchModel model, int clinicId, string clinicUserId)
        {
            return await Page(Filter(model, clinicId), model);
        }

        public async Task<int?> GenerateReservationNumber(int clinicRoomId, DateTime date, int clinicId)
        {
            if (!await db.Set<ClinicRoom>().AnyAsync(r => r.ClinicRoomId == clinicRoomId && r.ClinicId == clinicId))
                return null;
            return (await SameRoomAndDay(clinicRoomId, date, clinicId).MaxAsync(b => (int?)b.ReservationNumber) ?? 0) + 1;
        }

        public async Task<bool> IsReservationNumberAvailable(int? bookingId, int clinicRoomId, DateTime date, int reservationNumber, int clinicId)
        {
            return !await SameRoomAndDay(clinicRoomId, date, clinicId).AnyAsync(b => b.ReservationNumber == reservationNumber && b.BookingId != bookingId);
        }

        public async Task<List<BookingViewModel>> ReservedTime(BookingSearchModel model, int clinicId, string clinicUserId)
        {
            return mapper.Map<List<BookingViewModel>>(await Filter(model, clinicId)
                .Where(b => b.BookingStatusId != (int)BookingStatusEnum.Cancelled).ToListAsync());
        }

        /// <summary>Minutes each booking spent in each status it has left (a status ends when the next begins); Meta totals them per status.</summary>
        public async Task<ReportResponseViewModel> StatusDurationReport(BookingSearchModel model, int clinicId, string clinicUserId)
        {
            var names = await db.Set<BookingStatus>().ToDictionaryAsync(s => s.BookingStatusId, s => s.Name);
            var bookings = Filter(model, clinicId);
            var patients = (await bookings.Select(b => new { b.BookingId, b.Patient.FullName }).ToListAsync()).ToDictionary(b => b.BookingId, b => b.FullName);
            var history = await db.Set<BookingStatusHistory>().Where(h => bookings.Select(b => b.BookingId).Contains(h.BookingId))
                .OrderBy(h => h.Date).ThenBy(h => h.BookingStatusHistoryId).ToListAsync();
            var rows = history.GroupBy(h => h.BookingId)
                .SelectMany(g => g.Zip(g.Skip(1), (from, to) => new { from.BookingId, PatientName = patients[from.BookingId], from.BookingStatusId, Status = names[from.BookingStatusId], From = from.Date, To = to.Date, Minutes = Math.Round((to.Date - from.Date).TotalMinutes, 2) }))
                .ToList();
            var meta = rows.GroupBy(r => r.BookingStatusId)
                .Select(g => new { BookingStatusId = g.Key, Status = names[g.Key], Count = g.Count(), TotalMinutes = g.Sum(r => r.Minutes), AverageMinutes = Math.Round(g.Average(r => r.Minutes), 2) })
                .ToList();
            var page = Math.Max(model.Page, 1);
            return new ReportResponseViewModel { Total = rows.Count, Data = rows.Skip((page - 1) * model.RecordPerPage).Take(model.RecordPerPage).ToList(), Meta = meta };
        }

        public async Task<SearchResponseViewModel> DoneWithoutOperationReport(BookingSearchModel model, int clinicId, string clinicUserId)
        {
            var query = DoneWithoutOperation(model, clinicId);
            var page = Math.Max(model.Page, 1);
            return new SearchResponseViewModel { Total = await query.CountAsync(), Data = await query.Skip((page - 1) * model.RecordPerPage).Take(model.RecordPerPage).ToListAsync() };
        }

        /// <summary>Sends each doctor the bookings of the report that are theirs.</summary>
        public async Task<WhatsAppSendResultViewModel> SendDoneWithoutOperationReportWhatsApp(BookingSearchModel model, int clinicId, string clinicUserId)
        {
            var result = new WhatsAppSendResultViewModel();
            var errors = new List<string>();
            foreach (var doctor in (await DoneWithoutOperation(model, clinicId).ToListAsync()).GroupBy(r => r.DoctorId))
            {
                var first = doctor.First();
                var text = $"Bookings done without an operation record ({first.DoctorName}):\n"
                    + string.Join("\n", doctor.Select(r => $"{r.Date:yyyy-MM-dd HH:mm} #{r.ReservationNumber} {r.PatientName}"));
                await Send(first.DoctorMobile, text, $"Doctor {first.DoctorName} has no mobile number.", result, errors);
            }
            result.Success = errors.Count == 0;
            result.Message = string.Join(" ", errors);
            return result;
        }

        public async Task<BookingViewModel> ChangeBookingStatus(int bookingStatusId, int bookingId, int clinicId, string clinicUserId)
        {
            var booking = await Find(bookingId, clinicId);
            if (booking == null || !await db.Set<BookingStatus>().AnyAsync(s => s.BookingStatusId == bookingStatusId))
                return null;
            await SetStatus(booking, bookingStatusId, clinicUserId);
            return mapper.Map<BookingViewModel>(booking);
        }

        public async Task<bool> RemoveLinkWithOperationRecord(int bookingId, int clinicId, string clinicUserId)
        {
            var booking = await Find(bookingId, clinicId);
            if (booking == null)
                return false;
            booking.OperationRecordId = null;
            await db.SaveChangesAsync();
            return true;
        }

        public async Task SendBookingConfirmMessageOrThrow(int id, int clinicId, string clinicUserId)
        {
            var booking = await Query(clinicId).Include(b => b.Patient).FirstOrDefaultAsync(b => b.BookingId == id)
                ?? throw new InvalidOperationException("The booking was not found.");
            if (string.IsNullOrWhiteSpace(booking.Patient.Mobile))
                throw new InvalidOperationException($"Patient {booking.Patient.FullName} has no mobile number.");
            await messageHelper.Send(booking.Patient.Mobile, ConfirmText(booking));
        }

        public async Task<WhatsAppSendResultViewModel> SendBookingConfirmMessage(DateTime date, int clinicId, string clinicUserId, bool throwOnError)
        {
            var result = new WhatsAppSendResultViewModel();
            var errors = new List<string>();
            var day = date.Date;
            foreach (var booking in await Query(clinicId).Include(b => b.Patient).Where(b => b.Date >= day && b.Date < day.AddDays(1)).OrderBy(b => b.Date).ToListAsync())
            {
                var count = errors.Count;
                await Send(booking.Patient.Mobile, ConfirmText(booking), $"Patient {booking.Patient.FullName} has no mobile number.", result, errors);
                if (throwOnError && errors.Count > count)
                    throw new InvalidOperationException(errors[^1]);
            }
            result.Success = errors.Count == 0;
            result.Message = string.Join(" ", errors);
            return result;
        }

        public async Task<bool> Confirm(string id)
        {
            var booking = Guid.TryParse(id, out var code) ? await db.Set<Booking>().FirstOrDefaultAsync(b => b.ConfirmCode == code) : null;
            if (booking == null)
                return false;
            await SetStatus(booking, (int)BookingStatusEnum.Confirmed, null);
            return true;
        }

        private string ConfirmText(Booking booking)
        {
            return $"Your booking on {booking.Date:yyyy-MM-dd HH:mm} (number {booking.ReservationNumber}) is waiting for your confirmation: {configuration["Booking:ConfirmUrl"]}{booking.ConfirmCode}";
        }

        private async Task Send(string mobile, string text, string noMobile, WhatsAppSendResultViewModel result, List<string> errors)
        {
            if (string.IsNullOrWhiteSpace(mobile))
            {
                errors.Add(noMobile);
                return;
            }
            try
            {
                await messageHelper.Send(mobile, text);
                result.SentCount++;
            }
            catch (Exception ex) when (ex is InvalidOperationException or HttpRequestException)
            {
                errors.Add(ex.Message);
            }
        }

        private async Task SetStatus(Booking booking, int bookingStatusId, string clinicUserId)
        {
            if (booking.BookingStatusId == bookingStatusId)
                return;
            booking.BookingStatusId = bookingStatusId;
            await AddStatus(booking.BookingId, bookingStatusId, booking.ClinicId, clinicUserId);
        }

        private async Task AddStatus(int bookingId, int bookingStatusId, int clinicId, string clinicUserId)
        {
            db.Add(new BookingStatusHistory { BookingId = bookingId, BookingStatusId = bookingStatusId, ClinicId = clinicId, CreatedId = clinicUserId, Date = DateTime.Now });
            await db.SaveChangesAsync();
        }

        private IQueryable<Booking> SameRoomAndDay(int clinicRoomId, DateTime date, int clinicId)
        {
            var day = date.Date;
            return Query(clinicId).Where(b => b.ClinicRoomId == clinicRoomId && b.Date >= day && b.Date < day.AddDays(1));
        }

        private IQueryable<DoneRow> DoneWithoutOperation(BookingSearchModel model, int clinicId)
        {
            return Filter(model, clinicId).Where(b => b.BookingStatusId == (int)BookingStatusEnum.Done && b.OperationRecordId == null)
                .Select(b => new DoneRow(b.BookingId, b.Date, b.ReservationNumber, b.PatientId, b.Patient.FullName, b.Patient.Mobile, b.DoctorId, b.Doctor.Name, b.Doctor.Mobile, b.ClinicRoom.Name));
        }

        private IQueryable<Booking> Filter(BookingSearchModel model, int clinicId)
        {
            var query = Query(clinicId);
            if (model.PatientId != null)
                query = query.Where(b => b.PatientId == model.PatientId);
            if (model.DoctorId != null)
                query = query.Where(b => b.DoctorId == model.DoctorId);
            if (model.ClinicRoomId != null)
                query = query.Where(b => b.ClinicRoomId == model.ClinicRoomId);
            if (model.ClinicBranchId != null)
                query = query.Where(b => b.ClinicBranchId == model.ClinicBranchId);
            if (model.BookingStatusId != null)
                query = query.Where(b => b.BookingStatusId == model.BookingStatusId);
            if (model.FromDate != null)
                query = query.Where(b => b.Date >= model.FromDate.Value.Date);
            if (model.ToDate != null)
                query = query.Where(b => b.Date < model.ToDate.Value.Date.AddDays(1));
            return query.OrderBy(b => b.Date).ThenBy(b => b.ReservationNumber);
        }

        /// <summary>Patient, doctor and room belong to the clinic (the room gives the branch), the status exists and the room's number for the day is free.</summary>
        private async Task<bool> Valid(BookingViewModel model, int clinicId)
        {
            var room = await db.Set<ClinicRoom>().FirstOrDefaultAsync(r => r.ClinicRoomId == model.ClinicRoomId && r.ClinicId == clinicId);
            if (room == null || model.ReservationNumber <= 0)
                return false;
            model.ClinicBranchId = room.ClinicBranchId;
            return await db.Set<Patient>().AnyAsync(p => p.PatientId == model.PatientId && p.ClinicId == clinicId)
                && await db.Set<Doctor>().AnyAsync(d => d.DoctorId == model.DoctorId && d.ClinicId == clinicId)
                && await db.Set<BookingStatus>().AnyAsync(s => s.BookingStatusId == model.BookingStatusId)
                && await IsReservationNumberAvailable(model.BookingId == 0 ? null : model.BookingId, model.ClinicRoomId, model.Date, model.ReservationNumber, clinicId);
        }
    }
}
