/*
 * Cosmetic and laser record pages built on MedicalOperationPage, which supplies the medical
 * operation link, clinic, branch and audit fields. Units, Fluence and Shots are nullable, so a
 * page saved without them stores null rather than 0.
 */
namespace HealthyPlusModel.MedicalOperationSection.CosmeticSection
{
    public class MP_CosmeticProcedure : MedicalOperationPage
    {
        public int MP_CosmeticProcedureId { get; set; }
        public string Procedure { get; set; }
        public string Area { get; set; }
        public decimal? Units { get; set; }
    }
    public class MP_CosmeticProcedureFollowup : MedicalOperationPage
    {
        public int MP_CosmeticProcedureFollowupId { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
    }
    public class MP_Laser : MedicalOperationPage
    {
        public int MP_LaserId { get; set; }
        public string Area { get; set; }
        public decimal? Fluence { get; set; }
        public int? Shots { get; set; }
    }
}
