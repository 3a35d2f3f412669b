/*
 * Holds a follow-up entry and two procedure detail shapes. Their numeric fields are nullable, so
 * each value can be left unrecorded.
 */
namespace ClinicModel.MedicalOperationSection.CosmeticSection
{
    public class CosmeticProcedureFollowupViewModel
    {
        public int MP_CosmeticProcedureFollowupId { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
    }
    public class MP_CosmeticProcedureViewModel
    {
        public string Procedure { get; set; }
        public string Area { get; set; }
        public decimal? Units { get; set; }
    }
    public class MP_LaserViewModel
    {
        public string Area { get; set; }
        public decimal? Fluence { get; set; }
        /// <summary>
        /// Shots is an int here, while Fluence and Units are decimals.
        /// </summary>
        public int? Shots { get; set; }
    }
}
