using HealthyPlusModel.MedicalOperationSection;

namespace HealthyPlusModel.MedicalOperationSection.InfertilitySection
{
    public class MP_FollowUpInfertility : MedicalOperationPage { }
    public class MP_FollowUpInfertilityVisit : MedicalOperationPage
    {
        public string TechniqueIds { get; set; }
    }
    public class MP_InfertilitySheet : MedicalOperationPage { }
    public class MP_InfertilitySheetFolliculometry : MedicalOperationPage { }
}
