using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.PatientSection.PatientBundleSection;

namespace ClinicModel.PatientSection.PatientBundleSection;

public class PatientBundleConsumingViewModel { }
public class PatientBundleItemTransferConsumingViewModel
{
    public int? OperationRecordId { get; set; }
    public int? SalesBillId { get; set; }
    public int Count { get; set; }
}
public class PatientBundleItemTransferSearchModel : BaseSearchModel
{
    public int? PatientBundleId { get; set; }
    public int? ToPatientId { get; set; }
}
public class PatientBundleItemTransferViewModel
{
    public int PatientBundleItemTransferId { get; set; }
    public int PatientBundleId { get; set; }
    public int BundleItemId { get; set; }
    public int ToPatientId { get; set; }
    public int Count { get; set; }
    public DateTime Date { get; set; }
    public List<PatientBundleItemTransferConsumingViewModel> PatientBundleItemTransferConsumings { get; set; }
}
public class PatientBundlePaymentViewModel
{
    public int PatientBundlePaymentId { get; set; }
    public int PatientBundleId { get; set; }
    public int? PatientMoneyPackageId { get; set; }
    public decimal Amount { get; set; }
    public PaymentMethodEnum PaymentMethod { get; set; }
    public DateTime Date { get; set; }
}
public class PatientBundleSearchModel : BaseSearchModel
{
    public int? PatientId { get; set; }
    public bool? IsExpired { get; set; }
}
public class PatientBundleViewModel
{
    public int PatientBundleId { get; set; }
    public int ClinicBranchId { get; set; }
    public int PatientId { get; set; }
    public int BundleId { get; set; }
    public decimal Price { get; set; }
    public decimal Discount { get; set; }
    public decimal Paid { get; set; }
    public DateTime Date { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public bool IsExpired { get; set; }
    public List<PatientBundleItemViewModel> Items { get; set; }
}
public class ReturnedPatientBundleViewModel
{
    public int ReturnedPatientBundleId { get; set; }
    public int PatientBundleId { get; set; }
    public decimal Amount { get; set; }
    public DateTime Date { get; set; }
}
