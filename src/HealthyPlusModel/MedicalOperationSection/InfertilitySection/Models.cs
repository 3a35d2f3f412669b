/*
 * Infertility record pages built on MedicalOperationPage: the follow-up file, its dated visits,
 * the cycle sheet and its folliculometry scans. A visit may link to one operation and one transfer
 * type from the clinic's lookup lists; both links are optional.
 */
using HealthyPlusModel.MedicalOperationSection;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection.Lookup;

namespace HealthyPlusModel.MedicalOperationSection.InfertilitySection
{
    public class MP_FollowUpInfertility : MedicalOperationPage
    {
        public int MP_FollowUpInfertilityId { get; set; }
        public string InfertilityType { get; set; }
        public int? InfertilityYears { get; set; }
    }
    public class MP_FollowUpInfertilityVisit : MedicalOperationPage
    {
        public int MP_FollowUpInfertilityVisitId { get; set; }
        public DateTime Date { get; set; }
        public int? MP_FollowUpInfertilityOperationId { get; set; }
        public MP_FollowUpInfertilityOperation MP_FollowUpInfertilityOperation { get; set; }
        public int? MP_FollowUpInfertilityTransferTypeId { get; set; }
        public MP_FollowUpInfertilityTransferType MP_FollowUpInfertilityTransferType { get; set; }
        /// <summary>
        /// Techniques are held as text rather than in a link table, so the database enforces no
        /// foreign key for them and readers must parse the string.
        /// </summary>
        public string TechniqueIds { get; set; }
        public string Note { get; set; }
    }
    public class MP_InfertilitySheet : MedicalOperationPage
    {
        public int MP_InfertilitySheetId { get; set; }
        public DateTime? CycleStartDate { get; set; }
        public string Protocol { get; set; }
    }
    public class MP_InfertilitySheetFolliculometry : MedicalOperationPage
    {
        public int MP_InfertilitySheetFolliculometryId { get; set; }
        public DateTime Date { get; set; }
        public decimal? Endometrium { get; set; }
        public string RightOvary { get; set; }
        public string LeftOvary { get; set; }
    }
}
