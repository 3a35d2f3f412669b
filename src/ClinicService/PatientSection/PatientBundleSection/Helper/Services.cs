namespace ClinicService.PatientSection.PatientBundleSection.Helper
{
    public interface IPatientBundleHelper { }
    public class PatientBundleHelper : IPatientBundleHelper { }
}
