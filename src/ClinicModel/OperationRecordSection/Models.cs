/*
 * Defines the operation record shapes: the record itself with its drugs and receipts,
 * prescriptions and templates, consumables, discount reasons, returned receipts and follow-up
 * message scheduling. Three types compute Remaining on read instead of storing it: the record, the
 * totals row and the payments row. The statistics row inherits the totals formula. The statistics
 * and summary searches reuse every filter of OperationRecordSearchModel without adding any.
 */
using ClinicModel.OperationRecordSection.Prescription;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;

namespace ClinicModel.OperationRecordSection
{
    public class OperationFollowUpMessageTemplateViewModel
    {
        public int OperationFollowUpMessageTemplateId { get; set; }
        public int OperationId { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// DaysAfter is a plain int; this type does not restrict it to positive values.
        /// </summary>
        public int DaysAfter { get; set; }
    }
    public class OperationRecordConsumableSearchModel : BaseSearchModel
    {
        public int? OperationRecordId { get; set; }
    }
    /// <summary>
    /// Extends ConsumableViewModel from the StockTransactionSection namespace with the consumable
    /// row id and the key of its operation record.
    /// </summary>
    public class OperationRecordConsumableViewModel : StockTransactionSection.ConsumableViewModel
    {
        public int OperationRecordConsumableId { get; set; }
        public int OperationRecordId { get; set; }
    }
    public class OperationRecordDiscountReasonViewModel
    {
        public int OperationRecordDiscountReasonId { get; set; }
        public string Name { get; set; }
    }
    public class OperationRecordDrugViewModel
    {
        public int OperationRecordDrugId { get; set; }
        public int DrugId { get; set; }
        /// <summary>
        /// Names both the drug and one of its units. Quantity is a decimal, so fractional amounts
        /// are allowed.
        /// </summary>
        public int DrugUnitId { get; set; }
        public decimal Quantity { get; set; }
    }
    public class OperationRecordPrescriptionViewModel
    {
        public int OperationRecordId { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Starts as an empty list, so items can be appended without a null check.
        /// </summary>
        public List<OperationRecordPrescriptionItemViewModel> Items { get; set; } = new();
    }
    public class OperationRecordReceiptViewModel
    {
        public int OperationRecordReceiptId { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// Amount, Allocated and Returned are independent settable decimals, and nothing in this
        /// type ties them together.
        /// </summary>
        public decimal Allocated { get; set; }
        public decimal Returned { get; set; }
        public PaymentMethodEnum PaymentMethod { get; set; }
        public int? ClinicLockerId { get; set; }
        public DateTime Date { get; set; }
    }
    public class OperationRecordSearchModel : BaseSearchModel
    {
        public int? ClinicBranchId { get; set; }
        public int? PatientId { get; set; }
        public int? OperationId { get; set; }
        public int? DoctorId { get; set; }
        public int? NurseId { get; set; }
        public int? CompanyId { get; set; }
        /// <summary>
        /// A nullable bool, so the filter can be true, false or left unset.
        /// </summary>
        public bool? IsDoctorCase { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
    }
    public class OperationRecordPaymentsViewModel
    {
        public int OperationRecordId { get; set; }
        public decimal Cost { get; set; }
        public decimal Paid { get; set; }
        /// <summary>
        /// Computed on each read as Cost minus Paid, with no discount term. For example, Cost 750
        /// and Paid 750 give 0, and Cost 750 and Paid 800 give -50.
        /// </summary>
        public decimal Remaining => Cost - Paid;
        public List<OperationRecordReceiptViewModel> Receipts { get; set; }
    }
    public class OperationRecordTotalViewModel
    {
        public decimal Price { get; set; }
        public decimal Discount { get; set; }
        public decimal Paid { get; set; }
        /// <summary>
        /// Computed on each read as Price minus Discount minus Paid. For example, Price 1000,
        /// Discount 100 and Paid 400 give 500.
        /// </summary>
        public decimal Remaining => Price - Discount - Paid;
    }

    public class OperationRecordStatisticsSearchModel : OperationRecordSearchModel { }
    public class OperationRecordSummerySearchModel : OperationRecordSearchModel { }
    public class OperationRecordSummeryViewModel
    {
        public decimal Total { get; set; }
        /// <summary>
        /// Data is typed object, so the summary can carry any shape alongside its decimal Total.
        /// </summary>
        public object Data { get; set; }
    }
    /// <summary>
    /// Inherits Price, Discount, Paid and the computed Remaining, then adds labels, year, month,
    /// count and the doctor's share.
    /// </summary>
    public class OperationRecordStatisticsViewModel : OperationRecordTotalViewModel
    {
        public string Operation { get; set; }
        public string Doctor { get; set; }
        public int Year { get; set; }
        public int Month { get; set; }
        public int Count { get; set; }
        public decimal DoctorShare { get; set; }
    }
    public class OperationRecordViewModel
    {
        public int OperationRecordId { get; set; }
        public int ClinicBranchId { get; set; }
        public int PatientId { get; set; }
        public string PatientFullName { get; set; }
        public int? PatientCompanyId { get; set; }
        public int OperationId { get; set; }
        public string OperationName { get; set; }
        public int? DoctorId { get; set; }
        public string DoctorName { get; set; }
        public int? NurseId { get; set; }
        public string NurseName { get; set; }
        public int? CompanyId { get; set; }
        public DateTime Date { get; set; }
        public decimal Price { get; set; }
        public decimal Discount { get; set; }
        public int? OperationRecordDiscountReasonId { get; set; }
        public decimal CompanyShare { get; set; }
        public decimal DoctorRatio { get; set; }
        public bool IsDoctorCase { get; set; }
        public decimal Paid { get; set; }
        /// <summary>
        /// Uses the same formula as OperationRecordTotalViewModel but is declared again here,
        /// because this type does not derive from it.
        /// </summary>
        public decimal Remaining => Price - Discount - Paid;
        public List<OperationRecordDrugViewModel> OperationRecordDrugs { get; set; }
        public List<OperationRecordReceiptViewModel> OperationRecordReceipts { get; set; }
    }
    public class PrescriptionDrugViewModel
    {
        public int PrescriptionDrugId { get; set; }
        public string Name { get; set; }
        public string Form { get; set; }
        public string Strength { get; set; }
    }
    public class PrescriptionTemplateViewModel
    {
        public int PrescriptionTemplateId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Starts as an empty list, like the prescription items.
        /// </summary>
        public List<PrescriptionTemplateItemViewModel> Items { get; set; } = new();
    }
    public class ReturnedOperationRecordReceiptViewModel
    {
        public int ReturnedOperationRecordReceiptId { get; set; }
        public int OperationRecordReceiptId { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; }
    }
    public class ScheduleOperationFollowUpMessageModel
    {
        public int OperationRecordId { get; set; }
        /// <summary>
        /// The template id and send date are nullable, so a schedule request can give free text and
        /// leave the send date unset.
        /// </summary>
        public int? OperationFollowUpMessageTemplateId { get; set; }
        public string Message { get; set; }
        public DateTime? SendDate { get; set; }
    }
    public class OperationRecordScheduledMessageViewModel
    {
        public int OperationRecordScheduledMessageId { get; set; }
        public int OperationRecordId { get; set; }
        public string Message { get; set; }
        public string Mobile { get; set; }
        /// <summary>
        /// SendDate is required here, unlike in ScheduleOperationFollowUpMessageModel.
        /// </summary>
        public DateTime SendDate { get; set; }
    }

}
