namespace HealthyPlusModel.MedicalOperationSection.InfertilitySection.Lookup
{
    public class MP_FollowUpInfertilityOperation { }
    public class MP_FollowUpInfertilityTechnique { }
    public class MP_FollowUpInfertilityTransferType { }
}
