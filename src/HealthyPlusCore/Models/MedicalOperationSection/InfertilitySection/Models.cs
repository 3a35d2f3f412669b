/*
 * Client models for the two infertility pages. A follow-up infertility page holds visits, and an
 * infertility sheet holds folliculometry entries in place of visits.
 */
using HealthyPlusCore.Models.MedicalOperationSection;

namespace HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection
{
    public class MP_FollowUpInfertilityVisitViewModel
    {
        /// <summary>
        /// Zero marks a new visit on save. Any other value must be one of the page's existing
        /// visits.
        /// </summary>
        public int MP_FollowUpInfertilityVisitId { get; set; }
        public DateTime Date { get; set; }
        public int? MP_FollowUpInfertilityOperationId { get; set; }
        public int? MP_FollowUpInfertilityTransferTypeId { get; set; }
        /// <summary>
        /// Several technique lookup ids can be given for one visit.
        /// </summary>
        public List<int> TechniqueIds { get; set; }
        public string Note { get; set; }
    }
    public class MP_InfertilitySheetFolliculometryViewModel
    {
        /// <summary>
        /// The name follows the generic visit key rule, so 0 marks a new entry on save.
        /// </summary>
        public int MP_InfertilitySheetFolliculometryId { get; set; }
        public DateTime Date { get; set; }
        public decimal? Endometrium { get; set; }
        public string RightOvary { get; set; }
        public string LeftOvary { get; set; }
    }
    public class MP_FollowUpInfertilityPageModel : MedicalOperationPageModel<MP_FollowUpInfertilityVisitViewModel>
    {
        public string InfertilityType { get; set; }
        public int? InfertilityYears { get; set; }
    }
    /// <summary>
    /// Uses the folliculometry model as its visit type, so the sheet's entries are saved through
    /// the follow-up visit path.
    /// </summary>
    public class MP_InfertilitySheetPageModel : MedicalOperationPageModel<MP_InfertilitySheetFolliculometryViewModel>
    {
        public DateTime? CycleStartDate { get; set; }
        public string Protocol { get; set; }
    }
}
