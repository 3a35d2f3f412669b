/*
 * Devices and their usage records. A daily log per device holds an opening reading, an optional
 * closing side and variance details, with attachments tagged by reading type. Laser rows record
 * shots per session, tied to an operation record and a patient. Device, operation record and
 * patient links are Restrict, so none of them can be deleted while a log or laser row references
 * it.
 */
using HealthyPlusCore.Enums;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.PatientSection;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusModel.DeviceSection
{
    public class Device
    {
        public int DeviceId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class DeviceDailyLog
    {
        public int DeviceDailyLogId { get; set; }
        public int ClinicId { get; set; }
        public int DeviceId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public Device Device { get; set; }
        public DateTime LogDate { get; set; }
        /// <summary>
        /// Readings are long, not int, so a device counter above 2,147,483,647 still fits.
        /// </summary>
        public long OpeningReading { get; set; }
        public bool IsLate { get; set; }
        public bool IsInferred { get; set; }
        public string OpeningNotes { get; set; }
        public long? ClosingReading { get; set; }
        public string ClosingNotes { get; set; }
        public long? RecordedShots { get; set; }
        /// <summary>
        /// Nullable, like ClosingReading, RecordedShots and VarianceTypeId, so a log with no
        /// closing side holds null here rather than 0.
        /// </summary>
        public long? Variance { get; set; }
        public DeviceDailyLogVarianceTypeEnum? VarianceTypeId { get; set; }
        public DeviceDailyLogStatusEnum StatusId { get; set; }
        public string ResolutionNotes { get; set; }
        /// <summary>
        /// Attachments hang on the required DeviceDailyLogId; with EF Core's default for required
        /// relations, deleting a log cascades to its attachments.
        /// </summary>
        public List<DeviceDailyLogAttachment> Attachments { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }
    public class DeviceDailyLogAttachment
    {
        public int DeviceDailyLogAttachmentId { get; set; }
        public int ClinicId { get; set; }
        public int DeviceDailyLogId { get; set; }
        public DeviceDailyLogReadingTypeEnum ReadingTypeId { get; set; }
        public string Path { get; set; }
        public string BackupPath { get; set; }
        public FileStorageProviderEnum FileStorageProviderId { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
    }
    public class DeviceLaser
    {
        public int DeviceLaserId { get; set; }
        public int ClinicId { get; set; }
        public int DeviceId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public Device Device { get; set; }
        public int OperationRecordId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public OperationRecord OperationRecord { get; set; }
        public int PatientId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public Patient Patient { get; set; }
        public DateTime Date { get; set; }
        public int Shots { get; set; }
        public string Note { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }
}
