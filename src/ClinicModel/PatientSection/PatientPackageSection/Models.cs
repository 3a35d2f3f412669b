namespace ClinicModel.PatientSection.PatientPackageSection
{
    public class PatientMoneyPackageSearchModel { }
    public class PatientMoneyPackageViewModel { }
    public class PayWithPackageViewModel { }
    public class ReturnedPatientMoneyPackageViewModel { }
}
