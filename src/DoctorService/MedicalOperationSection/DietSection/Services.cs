namespace DoctorService.MedicalOperationSection.DietSection
{
    public interface IMP_DietHistoryService { }
    public class MP_DietHistoryService : IMP_DietHistoryService { }
}
