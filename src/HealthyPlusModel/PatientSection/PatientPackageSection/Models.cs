/*
 * Entity classes for money a patient deposits up front: PatientMoneyPackage stores the deposited
 * Amount with a separate Balance and a payment method, and ReturnedPatientMoneyPackage records a
 * refund against one package by PatientMoneyPackageId only, with no navigation property.
 */
using HealthyPlusCore.Enums;

namespace HealthyPlusModel.PatientSection.PatientPackageSection;

public class PatientMoneyPackage
{
    public int PatientMoneyPackageId { get; set; }
    public int ClinicId { get; set; }
    public int ClinicBranchId { get; set; }
    public int PatientId { get; set; }
    public decimal Amount { get; set; }
    public decimal Balance { get; set; }
    public PaymentMethodEnum PaymentMethod { get; set; }
    public DateTime Date { get; set; }
}
public class ReturnedPatientMoneyPackage
{
    public int ReturnedPatientMoneyPackageId { get; set; }
    public int ClinicId { get; set; }
    public int PatientMoneyPackageId { get; set; }
    public decimal Amount { get; set; }
    public DateTime Date { get; set; }
}
