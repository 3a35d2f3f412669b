namespace HealthyPlusModel.PatientSection.PatientPackageSection
{
    public class PatientMoneyPackage { }
    public class ReturnedPatientMoneyPackage { }
}
