/*
 * Entity classes for an operation performed on a patient (OperationRecord) and what hangs off it:
 * drugs used, consumables taken from a stock, receipts of payment and returns of them, discount
 * reasons, and follow-up messages built from per-operation templates. An OperationRecord restricts
 * deletes of its Patient and Operation. Its drug and receipt lists start empty, so code can add to
 * them without a null check. Receipts point back to the record, a returned receipt points to one
 * receipt, and a scheduled message holds its own Message, Mobile and SendDate.
 */
using HealthyPlusCore.Enums;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.OperationSection;
using HealthyPlusModel.PatientSection;
using HealthyPlusModel.PatientSection.Lookup;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusModel.OperationRecordSection
{
    public class OperationRecord
    {
        public int OperationRecordId { get; set; }
        public int ClinicId { get; set; }
        public int ClinicBranchId { get; set; }
        public int PatientId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public Patient Patient { get; set; }
        public int OperationId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public Operation Operation { get; set; }
        /// <summary>
        /// Doctor, nurse and company are each optional on a record, since their ids are nullable.
        /// </summary>
        public int? DoctorId { get; set; }
        public Doctor Doctor { get; set; }
        public int? NurseId { get; set; }
        public Nurse Nurse { get; set; }
        public int? CompanyId { get; set; }
        public Company Company { get; set; }
        public DateTime Date { get; set; }
        public decimal Price { get; set; }
        public decimal Discount { get; set; }
        /// <summary>
        /// Nullable, so a discount can be recorded without naming a reason.
        /// </summary>
        public int? OperationRecordDiscountReasonId { get; set; }
        public decimal CompanyShare { get; set; }
        public decimal DoctorRatio { get; set; }
        public bool IsDoctorCase { get; set; }
        public decimal Paid { get; set; }
        public List<OperationRecordDrug> OperationRecordDrugs { get; set; } = new();
        public List<OperationRecordReceipt> OperationRecordReceipts { get; set; } = new();
    }
    /// <summary>
    /// Inherits DrugUnitId, Quantity, ClinicId, ClinicStockId, Date and Price from Consumable, and
    /// adds only its key and the owning OperationRecordId.
    /// </summary>
    public class OperationRecordConsumable : StockTransactionSection.Consumable
    {
        public int OperationRecordConsumableId { get; set; }
        public int OperationRecordId { get; set; }
    }
    public class OperationRecordDiscountReason
    {
        public int OperationRecordDiscountReasonId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class OperationRecordDrug
    {
        public int OperationRecordDrugId { get; set; }
        public int OperationRecordId { get; set; }
        public int DrugId { get; set; }
        public int DrugUnitId { get; set; }
        public decimal Quantity { get; set; }
    }
    public class OperationRecordReceipt
    {
        public int OperationRecordReceiptId { get; set; }
        public int ClinicId { get; set; }
        public int OperationRecordId { get; set; }
        public OperationRecord OperationRecord { get; set; }
        public decimal Amount { get; set; }
        public decimal Allocated { get; set; }
        public PaymentMethodEnum PaymentMethod { get; set; }
        /// <summary>
        /// Nullable, so a receipt can be recorded without a locker.
        /// </summary>
        public int? ClinicLockerId { get; set; }
        public DateTime Date { get; set; }
    }
    public class ReturnedOperationRecordReceipt
    {
        public int ReturnedOperationRecordReceiptId { get; set; }
        public int ClinicId { get; set; }
        public int OperationRecordReceiptId { get; set; }
        public OperationRecordReceipt OperationRecordReceipt { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; }
    }
    public class OperationFollowUpMessageTemplate
    {
        public int OperationFollowUpMessageTemplateId { get; set; }
        public int ClinicId { get; set; }
        public int OperationId { get; set; }
        public Operation Operation { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Sets how many days after the operation a message built from this template is due.
        /// </summary>
        public int DaysAfter { get; set; }
    }
    public class OperationRecordScheduledMessage
    {
        public int OperationRecordScheduledMessageId { get; set; }
        public int ClinicId { get; set; }
        public int OperationRecordId { get; set; }
        public OperationRecord OperationRecord { get; set; }
        /// <summary>
        /// Nullable, so a scheduled message can exist without a template behind it.
        /// </summary>
        public int? OperationFollowUpMessageTemplateId { get; set; }
        public string Message { get; set; }
        public string Mobile { get; set; }
        public DateTime SendDate { get; set; }
        /// <summary>
        /// SentDate is nullable and stays empty until a send time is stored; IsCancelled is a
        /// separate flag and doesn't clear it.
        /// </summary>
        public DateTime? SentDate { get; set; }
        public bool IsCancelled { get; set; }
    }
}
