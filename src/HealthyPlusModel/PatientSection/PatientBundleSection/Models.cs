namespace HealthyPlusModel.PatientSection.PatientBundleSection
{
    public class PatientBundle { }
    public class PatientBundleConsuming { }
    public class PatientBundleItemTransfer { }
    public class PatientBundleItemTransferConsuming { }
    public class PatientBundlePayment { }
    public class ReturnedPatientBundle { }
}
