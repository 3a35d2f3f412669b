/*
 * Holds the marketing shapes: sender accounts and the link, status and relink requests that name
 * them, clinic ratings with aggregate stats, and campaigns. The campaign types stack by
 * inheritance. A preview carries only three nullable filters, a launch adds name, message and
 * sender, and the stored view adds id, status and delivery counts. Message rows belong to a
 * campaign through MarketingCampaignId, and each of these lists has its own search filter.
 */
using HealthyPlusCore.Models;
using HealthyPlusModel.MarketingCampaignSection;

namespace ClinicModel.MarketingCampaignSection
{
    public class ClinicSmmSenderViewModel
    {
        public int ClinicSmmSenderId { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        public string InstanceId { get; set; }
        public string ConnectionStatus { get; set; }
        /// <summary>
        /// Nullable, so a sender can exist with no recorded connection check.
        /// </summary>
        public DateTime? ConnectionCheckedDate { get; set; }
    }

    public class SmmWhatsAppLinkStartModel
    {
        public string Name { get; set; }
    }

    public class SmmWhatsAppLinkStatusModel
    {
        public string InstanceId { get; set; }
        public string Name { get; set; }
    }

    public class SmmWhatsAppRelinkModel
    {
        public int ClinicSmmSenderId { get; set; }
    }

    public class ClinicRatingViewModel
    {
        public int ClinicRatingId { get; set; }
        /// <summary>
        /// PatientId is nullable, so a rating need not be linked to a patient.
        /// </summary>
        public int? PatientId { get; set; }
        public string PatientFullName { get; set; }
        public int Score { get; set; }
        public string Comment { get; set; }
        public DateTime Date { get; set; }
    }

    public class ClinicRatingStatsViewModel
    {
        public int Count { get; set; }
        public double Average { get; set; }
        /// <summary>
        /// Maps an int score key to an int value. Count and Average are separate fields and are not
        /// derived from this dictionary here.
        /// </summary>
        public Dictionary<int, int> ByScore { get; set; }
    }

    public class MarketingCampaignPreviewModel
    {
        public int? GenderId { get; set; }
        public int? CompanyId { get; set; }
        public int? OperationId { get; set; }
    }

    /// <summary>
    /// Inherits GenderId, CompanyId and OperationId, so a launch request reuses exactly the fields
    /// that a preview takes.
    /// </summary>
    public class MarketingCampaignLaunchModel : MarketingCampaignPreviewModel
    {
        public string Name { get; set; }
        public string Message { get; set; }
        public int ClinicSmmSenderId { get; set; }
    }

    /// <summary>
    /// Deriving from the launch model gives a stored campaign the same filter, name, message and
    /// sender fields as the launch request.
    /// </summary>
    public class MarketingCampaignViewModel : MarketingCampaignLaunchModel
    {
        public int MarketingCampaignId { get; set; }
        public MarketingCampaignStatusEnum Status { get; set; }
        public int TotalCount { get; set; }
        public int SentCount { get; set; }
        public int FailedCount { get; set; }
        public DateTime CreatedDate { get; set; }
    }

    public class MarketingCampaignSearchModel : BaseSearchModel
    {
        public string Name { get; set; }
        public MarketingCampaignStatusEnum? Status { get; set; }
    }

    public class MarketingCampaignMessageViewModel
    {
        public int MarketingCampaignMessageId { get; set; }
        public int MarketingCampaignId { get; set; }
        public int PatientId { get; set; }
        public string PatientFullName { get; set; }
        public string Mobile { get; set; }
        public MarketingCampaignMessageStatusEnum Status { get; set; }
        public string Error { get; set; }
        public DateTime? SentDate { get; set; }
    }

    public class MarketingCampaignMessageSearchModel : BaseSearchModel
    {
        public int? MarketingCampaignId { get; set; }
        public MarketingCampaignMessageStatusEnum? Status { get; set; }
    }

    public class MarketingCampaignLogViewModel
    {
        public string Text { get; set; }
        public DateTime Date { get; set; }
    }

    public class PatientAppBannerViewModel
    {
        public int PatientAppBannerId { get; set; }
        public string Title { get; set; }
        public string ImageUrl { get; set; }
        public string Link { get; set; }
        public bool IsActive { get; set; }
    }
}
