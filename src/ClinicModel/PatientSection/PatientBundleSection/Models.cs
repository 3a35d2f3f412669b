namespace ClinicModel.PatientSection.PatientBundleSection
{
    public class PatientBundleConsumingViewModel { }
    public class PatientBundleItemTransferConsumingViewModel { }
    public class PatientBundleItemTransferSearchModel { }
    public class PatientBundleItemTransferViewModel { }
    public class PatientBundlePaymentViewModel { }
    public class PatientBundleSearchModel { }
    public class PatientBundleViewModel { }
    public class ReturnedPatientBundleViewModel { }
}
