/*
 * Models each device's daily log and its laser usage records. DeviceDailyLogViewModel is the core
 * row: the dashboard item pairs a device with its log, and the day-detail model groups one log
 * with laser entries and attachments. The search models add nullable device, date and status
 * filters to BaseSearchModel. ResolveVarianceModel names a log by id together with resolution
 * notes.
 */
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel.DeviceSection;

namespace ClinicModel.DeviceSection
{
    public class DeviceDailyLogDashboardModel
    {
        /// <summary>
        /// Nullable, so a request can omit the date.
        /// </summary>
        public DateTime? Date { get; set; }
    }
    public class DeviceDailyLogDashboardItem
    {
        public int DeviceId { get; set; }
        public string DeviceName { get; set; }
        public DeviceDailyLogViewModel Log { get; set; }
    }
    public class DeviceDailyLogDayDetailViewModel
    {
        public DeviceDailyLogViewModel Log { get; set; }
        public List<DeviceLaserViewModel> Lasers { get; set; }
        public List<DeviceDailyLogAttachment> Attachments { get; set; }
    }
    public class DeviceDailyLogSearchModel : BaseSearchModel
    {
        public int? DeviceId { get; set; }
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
        public DeviceDailyLogStatusEnum? StatusId { get; set; }
    }
    public class DeviceDailyLogViewModel
    {
        public int DeviceDailyLogId { get; set; }
        public int DeviceId { get; set; }
        public string DeviceName { get; set; }
        public DateTime LogDate { get; set; }
        /// <summary>
        /// Readings are long. OpeningReading is required while the closing-side values are
        /// nullable, so a log can hold an opening reading with the closing values still unset.
        /// </summary>
        public long OpeningReading { get; set; }
        public bool IsLate { get; set; }
        public bool IsInferred { get; set; }
        public string OpeningNotes { get; set; }
        public long? ClosingReading { get; set; }
        public string ClosingNotes { get; set; }
        public long? RecordedShots { get; set; }
        /// <summary>
        /// Variance and VarianceTypeId are both nullable and are set independently; nothing in this
        /// type ties them to the readings.
        /// </summary>
        public long? Variance { get; set; }
        public DeviceDailyLogVarianceTypeEnum? VarianceTypeId { get; set; }
        public DeviceDailyLogStatusEnum StatusId { get; set; }
        public string ResolutionNotes { get; set; }
    }
    public class DeviceLaserSearchModel : BaseSearchModel
    {
        public int? DeviceId { get; set; }
        public int? PatientId { get; set; }
        public int? OperationRecordId { get; set; }
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
    }
    public class DeviceLaserStatisticViewModel
    {
        public int DeviceId { get; set; }
        public string DeviceName { get; set; }
        public int OperationId { get; set; }
        public string OperationName { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Shots is long here, while DeviceLaserViewModel stores a single entry's Shots as int.
        /// </summary>
        public long Shots { get; set; }
    }
    public class DeviceLaserViewModel
    {
        public int DeviceLaserId { get; set; }
        public int DeviceId { get; set; }
        public string DeviceName { get; set; }
        public int OperationRecordId { get; set; }
        public int PatientId { get; set; }
        public string PatientFullName { get; set; }
        public DateTime Date { get; set; }
        public int Shots { get; set; }
        public string Note { get; set; }
    }
    public class ResolveVarianceModel
    {
        public int DeviceDailyLogId { get; set; }
        public string ResolutionNotes { get; set; }
    }
}
