namespace ClinicService.PatientSection.PatientBundleSection
{
    public interface IPatientBundleItemTransferService { }
    public interface IPatientBundlePaymentService { }
    public interface IPatientBundleService { }
    public interface IReturnedPatientBundleService { }
    public class PatientBundleItemTransferService : IPatientBundleItemTransferService { }
    public class PatientBundlePaymentService : IPatientBundlePaymentService { }
    public class PatientBundleService : IPatientBundleService { }
    public class ReturnedPatientBundleService : IReturnedPatientBundleService { }
}
