using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;

namespace ClinicModel.PatientSection.PatientPackageSection;

public class PatientMoneyPackageSearchModel : BaseSearchModel
{
    public int? PatientId { get; set; }
}
public class PatientMoneyPackageViewModel
{
    public int PatientMoneyPackageId { get; set; }
    public int ClinicBranchId { get; set; }
    public int PatientId { get; set; }
    public decimal Amount { get; set; }
    public decimal Balance { get; set; }
    public PaymentMethodEnum PaymentMethod { get; set; }
    public DateTime Date { get; set; }
}
public class PayWithPackageViewModel
{
    public int PatientMoneyPackageId { get; set; }
    public int? OperationRecordId { get; set; }
    public int? SalesBillId { get; set; }
    public int PatientBundleId { get; set; }
    public decimal Amount { get; set; }
    public DateTime Date { get; set; }
}
public class ReturnedPatientMoneyPackageViewModel
{
    public int ReturnedPatientMoneyPackageId { get; set; }
    public int PatientMoneyPackageId { get; set; }
    public decimal Amount { get; set; }
    public DateTime Date { get; set; }
}
