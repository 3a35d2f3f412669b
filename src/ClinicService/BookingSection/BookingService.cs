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
            if (result != null)
                await AddStatus(result.BookingId, result.BookingStatusId, clinicId, clinicUserId);
            return result;
        }

        public override async Task<BookingViewModel> Edit(BookingViewModel model, int clinicId, string clinicUserId)
        {
            var status = await Query(clinicId).Where(b => b.BookingId == model.BookingId).Select(b => (int?)b.BookingStatusId).FirstOrDefaultAsync();
            if (status == null || !await Valid(model, clinicId))
                return null;
            var result = await base.Edit(model, clinicId, clinicUserId);
            if (result != null && result.BookingStatusId != status)
                await AddStatus(result.BookingId, result.BookingStatusId, clinicId, clinicUserId);
            return result;
        }

        public Task<SearchResponseViewModel> Search(BookingSearchModel model, int clinicId, string clinicUserId) => Page(Filter(model, clinicId), model);

        public async Task<int?> GenerateReservationNumber(int clinicRoomId, DateTime date, int clinicId) =>
            (await SameRoomAndDay(clinicRoomId, date, clinicId).MaxAsync(b => (int?)b.ReservationNumber) ?? 0) + 1;

        public async Task<bool> IsReservationNumberAvailable(int? bookingId, int clinicRoomId, DateTime date, int reservationNumber, int clinicId) =>
            !await SameRoomAndDay(clinicRoomId, date, clinicId).AnyAsync(b => b.ReservationNumber == reservationNumber && b.BookingId != bookingId);

        public async Task<List<BookingViewModel>> ReservedTime(BookingSearchModel model, int clinicId, string clinicUserId) =>
            mapper.Map<List<BookingViewModel>>(await Filter(model, clinicId).Where(b => b.BookingStatusId != (int)BookingStatusEnum.Cancelled).ToListAsync());

        /// <summary>Minutes each booking spent in each status it has left (a status ends when the next begins); Meta totals them per status.</summary>
        public async Task<ReportResponseViewModel> StatusDurationReport(BookingSearchModel model, int clinicId, string clinicUserId)
        {
            var names = await db.Set<BookingStatus>().ToDictionaryAsync(s => s.BookingStatusId, s => s.Name);
            var ids = Filter(model, clinicId).Select(b => b.BookingId);
            var rows = (await db.Set<BookingStatusHistory>().Where(h => ids.Contains(h.BookingId)).OrderBy(h => h.Date).ThenBy(h => h.BookingStatusHistoryId)
                    .Select(h => new { h.BookingId, h.Booking.Patient.FullName, h.BookingStatusId, h.Date }).ToListAsync())
                .GroupBy(h => h.BookingId)
                .SelectMany(g => g.Zip(g.Skip(1), (from, to) => new { from.BookingId, PatientName = from.FullName, from.BookingStatusId, Status = names[from.BookingStatusId], From = from.Date, To = to.Date, Minutes = Math.Round((to.Date - from.Date).TotalMinutes, 2) }))
                .ToList();
            var meta = rows.GroupBy(r => r.BookingStatusId)
                .Select(g => new { BookingStatusId = g.Key, Status = names[g.Key], Count = g.Count(), TotalMinutes = g.Sum(r => r.Minutes), AverageMinutes = Math.Round(g.Average(r => r.Minutes), 2) }).ToList();
            return new ReportResponseViewModel { Total = rows.Count, Data = Slice(rows, model), Meta = meta };
        }

        public async Task<SearchResponseViewModel> DoneWithoutOperationReport(BookingSearchModel model, int clinicId, string clinicUserId)
        {
            var rows = await DoneWithoutOperation(model, clinicId).Select(b => new { b.BookingId, b.Date, b.ReservationNumber, b.PatientId, PatientName = b.Patient.FullName, b.Patient.Mobile, b.DoctorId,
                DoctorName = b.Doctor.Name, DoctorMobile = b.Doctor.Mobile, ClinicRoomName = b.ClinicRoom.Name }).ToListAsync();
            return new SearchResponseViewModel { Total = rows.Count, Data = Slice(rows, model) };
        }

        public async Task<WhatsAppSendResultViewModel> SendDoneWithoutOperationReportWhatsApp(BookingSearchModel model, int clinicId, string clinicUserId) =>
            await Send((await DoneWithoutOperation(model, clinicId).Include(b => b.Patient).Include(b => b.Doctor).ToListAsync()).GroupBy(b => b.Doctor).Select(d => (d.Key.Mobile, $"Doctor {d.Key.Name}",
                $"Bookings done without an operation record ({d.Key.Name}):\n" + string.Join("\n", d.Select(b => $"{b.Date:yyyy-MM-dd HH:mm} #{b.ReservationNumber} {b.Patient.FullName}")))));

        public async Task<BookingViewModel> ChangeBookingStatus(int bookingStatusId, int bookingId, int clinicId, string clinicUserId)
        {
            var booking = await Find(bookingId, clinicId);
            if (booking == null || !await SetStatus(booking, bookingStatusId, clinicUserId))
                return null;
            return mapper.Map<BookingViewModel>(booking);
        }

        public async Task<bool> RemoveLinkWithOperationRecord(int bookingId, int clinicId, string clinicUserId) =>
            await Query(clinicId).Where(b => b.BookingId == bookingId).ExecuteUpdateAsync(s => s.SetProperty(b => b.OperationRecordId, (int?)null)) > 0;

        public async Task SendBookingConfirmMessageOrThrow(int id, int clinicId, string clinicUserId)
        {
            var result = await Send(await Confirmations(Query(clinicId).Where(b => b.BookingId == id)));
            if (result.SentCount == 0)
                throw new InvalidOperationException(result.Success ? "The booking was not found." : result.Message);
        }

        public async Task<WhatsAppSendResultViewModel> SendBookingConfirmMessage(DateTime date, int clinicId, string clinicUserId, bool throwOnError) =>
            await Send(await Confirmations(Query(clinicId).Where(b => b.Date >= date.Date && b.Date < date.Date.AddDays(1) && b.BookingStatusId == (int)BookingStatusEnum.Booked).OrderBy(b => b.Date)));

        public async Task<bool> Confirm(string id)
        {
            var booking = Guid.TryParse(id, out var code) ? await db.Set<Booking>().FirstOrDefaultAsync(b => b.ConfirmCode == code) : null;
            if (booking == null || booking.BookingStatusId > (int)BookingStatusEnum.Confirmed)
                return false;
            await SetStatus(booking, (int)BookingStatusEnum.Confirmed, null);
            return true;
        }

        private async Task<IEnumerable<(string, string, string)>> Confirmations(IQueryable<Booking> bookings) => (await bookings.Include(b => b.Patient).ToListAsync()).Select(b => (b.Patient.Mobile, $"Patient {b.Patient.FullName}",
            $"Your booking on {b.Date:yyyy-MM-dd HH:mm} (number {b.ReservationNumber}) is waiting for your confirmation: {configuration["Booking:ConfirmUrl"]}{b.ConfirmCode}"));

        private async Task<WhatsAppSendResultViewModel> Send(IEnumerable<(string Mobile, string Who, string Text)> messages)
        {
            var result = new WhatsAppSendResultViewModel();
            var errors = new List<string>();
            foreach (var (mobile, who, text) in messages)
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(mobile))
                        throw new InvalidOperationException($"{who} has no mobile number.");
                    await messageHelper.Send(mobile, text);
                    result.SentCount++;
                }
                catch (Exception ex) when (ex is InvalidOperationException or HttpRequestException)
                {
                    errors.Add(ex.Message);
                }
            }
            result.Success = errors.Count == 0;
            result.Message = string.Join(" ", errors);
            return result;
        }

        private static List<T> Slice<T>(List<T> rows, BaseSearchModel model) => rows.Skip((Math.Max(model.Page, 1) - 1) * model.RecordPerPage).Take(model.RecordPerPage).ToList();

        private async Task<bool> SetStatus(Booking booking, int bookingStatusId, string clinicUserId)
        {
            if (booking.BookingStatusId == bookingStatusId)
                return true;
            booking.BookingStatusId = bookingStatusId;
            return await AddStatus(booking.BookingId, bookingStatusId, booking.ClinicId, clinicUserId);
        }

        private async Task<bool> AddStatus(int bookingId, int bookingStatusId, int clinicId, string clinicUserId)
        {
            db.Add(new BookingStatusHistory { BookingId = bookingId, BookingStatusId = bookingStatusId, ClinicId = clinicId, CreatedId = clinicUserId, Date = DateTime.Now });
            return await db.TrySaveChangesAsync();
        }

        private IQueryable<Booking> SameRoomAndDay(int clinicRoomId, DateTime date, int clinicId) =>
            Query(clinicId).Where(b => b.ClinicRoomId == clinicRoomId && b.Date >= date.Date && b.Date < date.Date.AddDays(1));

        private IQueryable<Booking> DoneWithoutOperation(BookingSearchModel model, int clinicId) =>
            Filter(model, clinicId).Where(b => b.BookingStatusId == (int)BookingStatusEnum.Done && b.OperationRecordId == null);

        private IQueryable<Booking> Filter(BookingSearchModel model, int clinicId)
        {
            var from = model.FromDate?.Date;
            var to = model.ToDate?.Date.AddDays(1);
            return Query(clinicId).Where(b => (model.PatientId == null || b.PatientId == model.PatientId) && (model.DoctorId == null || b.DoctorId == model.DoctorId)
                && (model.ClinicRoomId == null || b.ClinicRoomId == model.ClinicRoomId) && (model.ClinicBranchId == null || b.ClinicBranchId == model.ClinicBranchId)
                && (model.BookingStatusId == null || b.BookingStatusId == model.BookingStatusId) && (from == null || b.Date >= from) && (to == null || b.Date < to))
                .OrderBy(b => b.Date).ThenBy(b => b.ReservationNumber);
        }

        /// <summary>Patient, doctor and room belong to the clinic (the room gives the branch) and the room's number for the day is free.</summary>
        private async Task<bool> Valid(BookingViewModel model, int clinicId)
        {
            var room = await db.Set<ClinicRoom>().FirstOrDefaultAsync(r => r.ClinicRoomId == model.ClinicRoomId && r.ClinicId == clinicId);
            if (room == null)
                return false;
            model.ClinicBranchId = room.ClinicBranchId;
            return await db.Set<Patient>().AnyAsync(p => p.PatientId == model.PatientId && p.ClinicId == clinicId)
                && await db.Set<Doctor>().AnyAsync(d => d.DoctorId == model.DoctorId && d.ClinicId == clinicId)
                && await IsReservationNumberAvailable(model.BookingId == 0 ? null : model.BookingId, model.ClinicRoomId, model.Date, model.ReservationNumber, clinicId);
        }
    }
}
