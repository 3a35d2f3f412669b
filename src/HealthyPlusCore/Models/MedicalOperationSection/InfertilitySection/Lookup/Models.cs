namespace HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection.Lookup
{
    public class MP_FollowUpInfertilityOperationViewModel { }
    public class MP_FollowUpInfertilityTechniqueViewModel { }
    public class MP_FollowUpInfertilityTransferTypeViewModel { }
}
