namespace DoctorService.MedicalOperationSection.InfertilitySection.Lookup
{
    public interface IMP_FollowUpInfertilityOperationService { }
    public interface IMP_FollowUpInfertilityTechniqueService { }
    public interface IMP_FollowUpInfertilityTransferTypeService { }
    public class MP_FollowUpInfertilityOperationService : IMP_FollowUpInfertilityOperationService { }
    public class MP_FollowUpInfertilityTechniqueService : IMP_FollowUpInfertilityTechniqueService { }
    public class MP_FollowUpInfertilityTransferTypeService : IMP_FollowUpInfertilityTransferTypeService { }
}
