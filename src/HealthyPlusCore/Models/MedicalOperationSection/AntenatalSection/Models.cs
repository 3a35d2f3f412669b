/*
 * Client models for antenatal care pages: the page adds pregnancy details to its list of follow-up
 * visits.
 */
using HealthyPlusCore.Models.MedicalOperationSection;

namespace HealthyPlusCore.Models.MedicalOperationSection.AntenatalSection
{
    public class MP_AntenatalCareVisitViewModel
    {
        /// <summary>
        /// The key name follows the type name without ViewModel, which is how the follow-up service
        /// finds a visit's id by reflection. A value of 0 marks a new visit.
        /// </summary>
        public int MP_AntenatalCareVisitId { get; set; }
        public DateTime Date { get; set; }
        public int? GestationalWeeks { get; set; }
        public decimal? Weight { get; set; }
        public string BloodPressure { get; set; }
        public string Note { get; set; }
    }
    public class MP_AntenatalCarePageModel : MedicalOperationPageModel<MP_AntenatalCareVisitViewModel>
    {
        public DateTime? LastMenstrualPeriod { get; set; }
        public int? Gravida { get; set; }
        public int? Para { get; set; }
    }
}
