/*
 * View models for diet history. The page model adds height, weight and target weight to the shared
 * medical operation page model, typed by a followup entry that records a date, a weight and a
 * note.
 */
using HealthyPlusCore.Models.MedicalOperationSection;

namespace DoctorModel.MedicalOperationSection.DietSection
{
    public class MP_DietHistoryFollowupViewModel
    {
        public int MP_DietHistoryFollowupId { get; set; }
        public DateTime Date { get; set; }
        public decimal? Weight { get; set; }
        public string Note { get; set; }
    }
    /// <summary>
    /// The generic argument makes the shared page model carry MP_DietHistoryFollowupViewModel
    /// entries.
    /// </summary>
    public class MP_DietHistoryViewModel : MedicalOperationPageModel<MP_DietHistoryFollowupViewModel>
    {
        public int MedicalOperationId { get; set; }
        public decimal? Height { get; set; }
        public decimal? Weight { get; set; }
        public decimal? TargetWeight { get; set; }
    }
}
