namespace DoctorModel.MedicalOperationSection.DietSection
{
    public class MP_DietHistoryViewModel { }
}
