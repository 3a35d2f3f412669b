/*
 * Patient marketing: sender accounts, campaigns aimed at patients through optional gender, company
 * and operation ids, the per-patient messages a campaign produces, campaign logs, patient ratings
 * and app banners. A campaign's progress is kept twice: in TotalCount, SentCount and FailedCount,
 * and in the Status of its message rows.
 */
using HealthyPlusModel.PatientSection;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusModel.MarketingCampaignSection
{
    public enum MarketingCampaignStatusEnum
    {
        /// <summary>
        /// Numbering starts at 1, with Paused, Cancelled and Completed as 2, 3 and 4, so the 0 of
        /// an unset Status matches no member.
        /// </summary>
        Running = 1,
        Paused,
        Cancelled,
        Completed
    }

    public enum MarketingCampaignMessageStatusEnum
    {
        /// <summary>
        /// Pending is 1, Sent 2, Failed 3 and Cancelled 4, so a stored 0 means no status was ever
        /// set.
        /// </summary>
        Pending = 1,
        Sent,
        Failed,
        Cancelled
    }

    public class ClinicSmmSender
    {
        public int ClinicSmmSenderId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        public string InstanceId { get; set; }
        public string ConnectionStatus { get; set; }
        public DateTime? ConnectionCheckedDate { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }

    public class ClinicRating
    {
        public int ClinicRatingId { get; set; }
        public int ClinicId { get; set; }
        public int? PatientId { get; set; }
        /// <summary>
        /// SetNull matches the nullable PatientId: deleting a patient keeps the rating and only
        /// clears the link.
        /// </summary>
        [DeleteBehavior(DeleteBehavior.SetNull)]
        public Patient Patient { get; set; }
        public int Score { get; set; }
        public string Comment { get; set; }
        public DateTime Date { get; set; }
    }

    public class MarketingCampaign
    {
        public int MarketingCampaignId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// A plain id with no navigation, so this class makes no foreign key to the sender.
        /// </summary>
        public int ClinicSmmSenderId { get; set; }
        public int? GenderId { get; set; }
        public int? CompanyId { get; set; }
        public int? OperationId { get; set; }
        public MarketingCampaignStatusEnum Status { get; set; }
        public int TotalCount { get; set; }
        public int SentCount { get; set; }
        public int FailedCount { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }

    public class MarketingCampaignMessage
    {
        public int MarketingCampaignMessageId { get; set; }
        public int ClinicId { get; set; }
        public int MarketingCampaignId { get; set; }
        /// <summary>
        /// This required link has no DeleteBehavior, so deleting a campaign cascades to its
        /// messages and, by the same rule, its logs. The Restrict patient link blocks deleting a
        /// patient who has messages.
        /// </summary>
        public MarketingCampaign MarketingCampaign { get; set; }
        public int PatientId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public Patient Patient { get; set; }
        /// <summary>
        /// The number is stored on the message itself, so it stays as sent even if the patient's
        /// record changes later.
        /// </summary>
        public string Mobile { get; set; }
        public MarketingCampaignMessageStatusEnum Status { get; set; }
        public string Error { get; set; }
        public DateTime? SentDate { get; set; }
    }

    public class MarketingCampaignLog
    {
        public int MarketingCampaignLogId { get; set; }
        public int ClinicId { get; set; }
        public int MarketingCampaignId { get; set; }
        public MarketingCampaign MarketingCampaign { get; set; }
        public string Text { get; set; }
        public DateTime Date { get; set; }
        public string CreatedId { get; set; }
    }

    public class PatientAppBanner
    {
        public int PatientAppBannerId { get; set; }
        public int ClinicId { get; set; }
        public string Title { get; set; }
        public string ImageUrl { get; set; }
        public string Link { get; set; }
        public bool IsActive { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }
}
