/*
 * Antenatal record pages. Both classes take the medical operation link, clinic, branch and audit
 * fields from MedicalOperationPage, and the context registers each through its own MP_...Id key.
 * The care page holds pregnancy history and each visit holds one dated reading.
 */
using HealthyPlusModel.MedicalOperationSection;

namespace HealthyPlusModel.MedicalOperationSection.AntenatalSection
{
    public class MP_AntenatalCare : MedicalOperationPage
    {
        public int MP_AntenatalCareId { get; set; }
        public DateTime? LastMenstrualPeriod { get; set; }
        public int? Gravida { get; set; }
        public int? Para { get; set; }
    }
    public class MP_AntenatalCareVisit : MedicalOperationPage
    {
        public int MP_AntenatalCareVisitId { get; set; }
        public DateTime Date { get; set; }
        public int? GestationalWeeks { get; set; }
        public decimal? Weight { get; set; }
        public string BloodPressure { get; set; }
        public string Note { get; set; }
    }
}
