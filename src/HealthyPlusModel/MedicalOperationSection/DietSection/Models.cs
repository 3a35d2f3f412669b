/*
 * Diet record pages on MedicalOperationPage: a history with height, weight and target, and dated
 * follow-ups. Every measure is nullable, so an unmeasured value stays null.
 */
namespace HealthyPlusModel.MedicalOperationSection.DietSection
{
    public class MP_DietHistory : MedicalOperationPage
    {
        public int MP_DietHistoryId { get; set; }
        public decimal? Height { get; set; }
        public decimal? Weight { get; set; }
        public decimal? TargetWeight { get; set; }
    }
    public class MP_DietHistoryFollowup : MedicalOperationPage
    {
        public int MP_DietHistoryFollowupId { get; set; }
        public DateTime Date { get; set; }
        public decimal? Weight { get; set; }
        public string Note { get; set; }
    }
}
