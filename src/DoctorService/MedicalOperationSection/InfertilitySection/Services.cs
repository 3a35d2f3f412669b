namespace DoctorService.MedicalOperationSection.InfertilitySection
{
    public interface IMP_FollowUpInfertilityService { }
    public interface IMP_InfertilitySheetService { }
    public class MP_FollowUpInfertilityService : IMP_FollowUpInfertilityService { }
    public class MP_InfertilitySheetService : IMP_InfertilitySheetService { }
}
