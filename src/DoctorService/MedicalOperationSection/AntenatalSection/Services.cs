namespace DoctorService.MedicalOperationSection.AntenatalSection
{
    public interface IMP_AntenatalCareService { }
    public class MP_AntenatalCareService : IMP_AntenatalCareService { }
}
