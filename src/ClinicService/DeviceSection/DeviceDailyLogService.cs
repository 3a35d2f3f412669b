/*
 * Tracks one meter log per device per day for a clinic. An opening reading creates the day's log.
 * A closing reading compares the meter's movement with the shots recorded in that day's laser
 * sessions, and any difference sends the log for review until someone resolves it. The status
 * moves from Open to Closed, or from Open to PendingReview and then Resolved, and the private
 * Update helper lets each step run only from the status it expects. Lasers supplies the day's
 * sessions to both the closing calculation and the day detail view, and every query is limited by
 * clinicId.
 */
using AutoMapper;
using ClinicModel.DeviceSection;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.DeviceSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.DeviceSection
{
    public interface IDeviceDailyLogService : IBaseBusinessService<DeviceDailyLog, DeviceDailyLogViewModel>
    {
        Task<List<DeviceDailyLogDashboardItem>> GetDashboard(DeviceDailyLogDashboardModel model, int clinicId, string clinicUserId);
        Task<SearchResponseViewModel> Search(DeviceDailyLogSearchModel model, int clinicId, string clinicUserId);
        Task<DeviceDailyLogDayDetailViewModel> GetDayDetail(int id, int clinicId, string clinicUserId);
        Task<int> GetPendingIssuesCount(int clinicId);
        Task<DeviceDailyLogViewModel> InsertOpeningReading(int deviceId, DateTime logDate, long reading, bool isLate, bool isInferred, string notes, int clinicId, string clinicUserId);
        Task<DeviceDailyLogViewModel> InsertClosingReading(int deviceDailyLogId, long reading, string notes, int clinicId, string clinicUserId);
        Task<DeviceDailyLogViewModel> ResolveVariance(ResolveVarianceModel model, int clinicId, string clinicUserId);
        Task<DeviceDailyLogAttachment> AddAttachment(int deviceDailyLogId, DeviceDailyLogReadingTypeEnum readingType, string path, string backupPath,
            FileStorageProviderEnum provider, string fileName, long fileSize, int clinicId, string clinicUserId);
        Task<DeviceDailyLogAttachment> GetAttachmentById(int id, int clinicId, string clinicUserId);
    }

    public class DeviceDailyLogService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<DeviceDailyLog, DeviceDailyLogViewModel>(db, mapper), IDeviceDailyLogService
    {
        /// <summary>
        /// Loads the device with each log so mapped view models carry device data; Find, Search,
        /// the dashboard and the pending count all read through this query.
        /// </summary>
        protected override IQueryable<DeviceDailyLog> Query(int clinicId) => base.Query(clinicId).Include(l => l.Device);

        public async Task<List<DeviceDailyLogDashboardItem>> GetDashboard(DeviceDailyLogDashboardModel model, int clinicId, string clinicUserId)
        {
            // Defaults to today and drops the time part, which matches how InsertOpeningReading
            // stores LogDate as a bare date.
            var day = (model.Date ?? DateTime.Today).Date;
            var logs = await Query(clinicId).Where(l => l.LogDate == day).ToListAsync();
            // Every device of the clinic appears once, sorted by name and paired with its log for
            // the day, so a device with no readings yet still gets a row.
            return (await db.Set<Device>().Where(d => d.ClinicId == clinicId).OrderBy(d => d.Name).ToListAsync())
                .Select(d => new DeviceDailyLogDashboardItem { DeviceId = d.DeviceId, DeviceName = d.Name, Log = mapper.Map<DeviceDailyLogViewModel>(logs.FirstOrDefault(l => l.DeviceId == d.DeviceId)) }).ToList();
        }

        public Task<SearchResponseViewModel> Search(DeviceDailyLogSearchModel model, int clinicId, string clinicUserId)
        {
            // Both bounds are cut to dates and compared inclusively, so a To of the 5th still
            // includes the log dated the 5th.
            var from = model.From?.Date;
            var to = model.To?.Date;
            // A null filter is skipped inside the expression; results run newest day first, then
            // by device name within a day.
            return Page(Query(clinicId).Where(l => (model.DeviceId == null || l.DeviceId == model.DeviceId) && (from == null || l.LogDate >= from) && (to == null || l.LogDate <= to)
                && (model.StatusId == null || l.StatusId == model.StatusId)).OrderByDescending(l => l.LogDate).ThenBy(l => l.Device.Name), model);
        }

        /// <summary>
        /// Selects the log's clinic and device sessions whose timestamp falls in [LogDate, LogDate
        /// + 1 day), so a session at 23:50 counts and one at the next midnight does not.
        /// </summary>
        private IQueryable<DeviceLaser> Lasers(DeviceDailyLog log) =>
            db.Set<DeviceLaser>().Where(l => l.ClinicId == log.ClinicId && l.DeviceId == log.DeviceId && l.Date >= log.LogDate && l.Date < log.LogDate.AddDays(1));

        public async Task<DeviceDailyLogDayDetailViewModel> GetDayDetail(int id, int clinicId, string clinicUserId)
        {
            var log = await Find(id, clinicId);
            // Returns null when the log is missing or belongs to another clinic; otherwise pairs
            // it with that day's sessions in time order, with device and patient loaded, and its
            // attachments read without tracking.
            return log == null ? null : new DeviceDailyLogDayDetailViewModel
            {
                Log = mapper.Map<DeviceDailyLogViewModel>(log),
                Lasers = mapper.Map<List<DeviceLaserViewModel>>(await Lasers(log).Include(l => l.Device).Include(l => l.Patient).OrderBy(l => l.Date).ToListAsync()),
                Attachments = await db.Set<DeviceDailyLogAttachment>().AsNoTracking().Where(a => a.DeviceDailyLogId == id).ToListAsync()
            };
        }

        /// <summary>
        /// Counts the logs still waiting for ResolveVariance.
        /// </summary>
        public Task<int> GetPendingIssuesCount(int clinicId) => Query(clinicId).CountAsync(l => l.StatusId == DeviceDailyLogStatusEnum.PendingReview);

        public async Task<DeviceDailyLogViewModel> InsertOpeningReading(int deviceId, DateTime logDate, long reading, bool isLate, bool isInferred, string notes, int clinicId, string clinicUserId)
        {
            var day = logDate.Date;
            // Returns null when the device is not this clinic's, or when the device already has a
            // log for that day, which keeps to one log per device per day.
            if (!await db.Set<Device>().AnyAsync(d => d.DeviceId == deviceId && d.ClinicId == clinicId)
                || await Query(clinicId).AnyAsync(l => l.DeviceId == deviceId && l.LogDate == day))
                return null;
            // A new log starts Open, the only status that accepts a closing reading.
            var log = new DeviceDailyLog
            {
                ClinicId = clinicId, DeviceId = deviceId, LogDate = day, OpeningReading = reading, IsLate = isLate, IsInferred = isInferred, OpeningNotes = notes,
                StatusId = DeviceDailyLogStatusEnum.Open
            };
            Stamp(db.Add(log), "Created", clinicUserId);
            await db.SaveChangesAsync();
            return mapper.Map<DeviceDailyLogViewModel>(log);
        }

        /// <summary>
        /// Only an Open log can be closed. RecordedShots is the sum of the day's session shots,
        /// summed as long. For example, an opening of 10,000 with 450 recorded shots gives a
        /// variance of 30 for a closing of 10,480, 0 for 10,450, and −50 for 10,400.
        /// </summary>
        public Task<DeviceDailyLogViewModel> InsertClosingReading(int deviceDailyLogId, long reading, string notes, int clinicId, string clinicUserId) =>
            Update(deviceDailyLogId, DeviceDailyLogStatusEnum.Open, clinicId, clinicUserId, async log =>
            {
                (log.RecordedShots, log.ClosingReading, log.ClosingNotes) = (await Lasers(log).SumAsync(l => (long)l.Shots), reading, notes);
                log.Variance = reading - log.OpeningReading - log.RecordedShots;
                // A positive variance means the meter moved more than the recorded shots explain
                // (MeterAhead); a negative one means it moved less (MeterBehind).
                log.VarianceTypeId = log.Variance == 0 ? DeviceDailyLogVarianceTypeEnum.None
                    : log.Variance > 0 ? DeviceDailyLogVarianceTypeEnum.MeterAhead : DeviceDailyLogVarianceTypeEnum.MeterBehind;
                // Only a zero variance closes the log at once; any other value leaves it
                // PendingReview.
                log.StatusId = log.Variance == 0 ? DeviceDailyLogStatusEnum.Closed : DeviceDailyLogStatusEnum.PendingReview;
            });

        /// <summary>
        /// Only a PendingReview log can be resolved; this stores the notes and sets Resolved,
        /// leaving the variance figures as they were.
        /// </summary>
        public Task<DeviceDailyLogViewModel> ResolveVariance(ResolveVarianceModel model, int clinicId, string clinicUserId) =>
            Update(model.DeviceDailyLogId, DeviceDailyLogStatusEnum.PendingReview, clinicId, clinicUserId, log =>
            {
                (log.StatusId, log.ResolutionNotes) = (DeviceDailyLogStatusEnum.Resolved, model.ResolutionNotes);
                return Task.CompletedTask;
            });

        /// <summary>
        /// Shared transition step. A missing log gives a null status, which never equals the
        /// required one, so both a missing log and a wrong status return null. The change callback
        /// runs before the save, so whatever it sets is written in the same SaveChanges.
        /// </summary>
        private async Task<DeviceDailyLogViewModel> Update(int id, DeviceDailyLogStatusEnum status, int clinicId, string clinicUserId,
            Func<DeviceDailyLog, Task> change)
        {
            var log = await Find(id, clinicId);
            if (log?.StatusId != status)
                return null;
            await change(log);
            Stamp(db.Entry(log), "Modified", clinicUserId);
            await db.SaveChangesAsync();
            return mapper.Map<DeviceDailyLogViewModel>(log);
        }

        /// <summary>
        /// Returns null when the log is not found in this clinic; otherwise it saves the attachment
        /// metadata and returns the entity itself rather than a view model.
        /// </summary>
        public async Task<DeviceDailyLogAttachment> AddAttachment(int deviceDailyLogId, DeviceDailyLogReadingTypeEnum readingType, string path, string backupPath,
            FileStorageProviderEnum provider, string fileName, long fileSize, int clinicId, string clinicUserId)
        {
            if (await Find(deviceDailyLogId, clinicId) == null)
                return null;
            var attachment = new DeviceDailyLogAttachment { ClinicId = clinicId, DeviceDailyLogId = deviceDailyLogId, ReadingTypeId = readingType, Path = path, BackupPath = backupPath, FileStorageProviderId = provider, FileName = fileName, FileSize = fileSize };
            Stamp(db.Add(attachment), "Created", clinicUserId);
            await db.SaveChangesAsync();
            return attachment;
        }

        /// <summary>
        /// Matches the clinic as well as the id, so an attachment of another clinic is not returned
        /// even if its id is known.
        /// </summary>
        public Task<DeviceDailyLogAttachment> GetAttachmentById(int id, int clinicId, string clinicUserId) =>
            db.Set<DeviceDailyLogAttachment>().AsNoTracking().FirstOrDefaultAsync(a => a.DeviceDailyLogAttachmentId == id && a.ClinicId == clinicId);
    }
}
