namespace ClinicService.PatientSection.PatientPackageSection
{
    public interface IPatientMoneyPackageService { }
    public interface IReturnedPatientMoneyPackageService { }
    public class PatientMoneyPackageService : IPatientMoneyPackageService { }
    public class ReturnedPatientMoneyPackageService : IReturnedPatientMoneyPackageService { }
}
