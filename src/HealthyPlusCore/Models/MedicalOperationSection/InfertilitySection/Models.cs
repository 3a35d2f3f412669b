using HealthyPlusCore.Models.MedicalOperationSection;

namespace HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection
{
    public class MP_FollowUpInfertilityVisitViewModel
    {
        public List<int> TechniqueIds { get; set; }
    }
    public class MP_InfertilitySheetFolliculometryViewModel { }
    public class MP_FollowUpInfertilityPageModel : MedicalOperationPageModel<MP_FollowUpInfertilityVisitViewModel> { }
    public class MP_InfertilitySheetPageModel : MedicalOperationPageModel<MP_InfertilitySheetFolliculometryViewModel> { }
}
