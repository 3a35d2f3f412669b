/*
 * Entity classes for bundles sold to patients and for how they are used up. A PatientBundle is a
 * purchase with a price, discount, paid amount and optional expiry. Consumption rows draw it down,
 * transfer rows move bundle items to another patient, payment rows pay toward it, and return rows
 * refund it. The classes link only by id properties, with no navigation properties, so callers
 * join them through PatientBundleId, BundleItemId and the like.
 */
using HealthyPlusCore.Enums;

namespace HealthyPlusModel.PatientSection.PatientBundleSection;

public class PatientBundle
{
    public int PatientBundleId { get; set; }
    public int ClinicId { get; set; }
    public int ClinicBranchId { get; set; }
    public int PatientId { get; set; }
    public int BundleId { get; set; }
    public decimal Price { get; set; }
    public decimal Discount { get; set; }
    public decimal Paid { get; set; }
    public DateTime Date { get; set; }
    /// <summary>
    /// Nullable, so a bundle can have no expiry date; IsExpired is a separate stored flag and is
    /// not derived from this date.
    /// </summary>
    public DateTime? ExpiryDate { get; set; }
    public bool IsExpired { get; set; }
}
public class PatientBundleConsuming
{
    public int PatientBundleConsumingId { get; set; }
    /// <summary>
    /// Every reference here is nullable, so one consumption row can point at a bundle or a money
    /// package and at an operation record or a sales bill, using only the ids that apply.
    /// </summary>
    public int? PatientBundleId { get; set; }
    public int? BundleItemId { get; set; }
    public int? PatientMoneyPackageId { get; set; }
    public int? OperationRecordId { get; set; }
    public int? SalesBillId { get; set; }
    /// <summary>
    /// Count records how many uses this row takes, and Amount records money, so one row can record
    /// both.
    /// </summary>
    public int Count { get; set; }
    public decimal Amount { get; set; }
}
public class PatientBundleItemTransfer
{
    public int PatientBundleItemTransferId { get; set; }
    public int ClinicId { get; set; }
    public int PatientBundleId { get; set; }
    public int BundleItemId { get; set; }
    /// <summary>
    /// The patient who receives Count units of BundleItemId out of the PatientBundleId bundle.
    /// </summary>
    public int ToPatientId { get; set; }
    public int Count { get; set; }
    public DateTime Date { get; set; }
    /// <summary>
    /// Starts empty; each child row records uses of the transferred items against an operation
    /// record or a sales bill.
    /// </summary>
    public List<PatientBundleItemTransferConsuming> PatientBundleItemTransferConsumings { get; set; } = new();
}
public class PatientBundleItemTransferConsuming
{
    public int PatientBundleItemTransferConsumingId { get; set; }
    public int PatientBundleItemTransferId { get; set; }
    public int? OperationRecordId { get; set; }
    public int? SalesBillId { get; set; }
    public int Count { get; set; }
}
public class PatientBundlePayment
{
    public int PatientBundlePaymentId { get; set; }
    public int ClinicId { get; set; }
    public int PatientBundleId { get; set; }
    /// <summary>
    /// Nullable, so a payment can be made with or without drawing on a patient's money package.
    /// </summary>
    public int? PatientMoneyPackageId { get; set; }
    public decimal Amount { get; set; }
    public PaymentMethodEnum PaymentMethod { get; set; }
    public DateTime Date { get; set; }
}
public class ReturnedPatientBundle
{
    public int ReturnedPatientBundleId { get; set; }
    public int ClinicId { get; set; }
    public int PatientBundleId { get; set; }
    public decimal Amount { get; set; }
    public DateTime Date { get; set; }
}
