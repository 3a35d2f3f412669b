/*
 * Entity classes for sales bills drawn from a stock and returns against them. A SalesBill can name
 * a patient, a company and a doctor, each optional, and it restricts deletes of its ClinicStock
 * and ClinicBranch. It carries navigation lists of items, receipts, consumables and returns. Sales
 * items are StockItem lines with a Price and a restricted DrugUnit. A ReturnedSalesBill is a
 * StockDocument that points to its SalesBillId and records a payment method, and each returned
 * line names the SalesBillItemId it takes back.
 */
using HealthyPlusCore.Enums;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.DrugSection;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.PatientSection;
using HealthyPlusModel.PatientSection.Lookup;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusModel.StockTransactionSection.Sales
{
    public class ReturnedSalesBill : StockDocument
    {
        public int ReturnedSalesBillId { get; set; }
        public int SalesBillId { get; set; }
        public decimal Total { get; set; }
        public PaymentMethodEnum PaymentMethod { get; set; }
        /// <summary>
        /// Starts empty, so lines can be added to a new return without a null check.
        /// </summary>
        public List<ReturnedSalesBillItem> ReturnedSalesBillItem { get; set; } = new();
    }
    public class ReturnedSalesBillItem : StockItem
    {
        public int ReturnedSalesBillItemId { get; set; }
        public int ReturnedSalesBillId { get; set; }
        public int SalesBillItemId { get; set; }
        public decimal Price { get; set; }
    }
    public class SalesBill
    {
        public int SalesBillId { get; set; }
        public int ClinicId { get; set; }
        public int ClinicBranchId { get; set; }
        public int ClinicStockId { get; set; }
        public int Code { get; set; }
        /// <summary>
        /// Patient, company and doctor ids are nullable, so a bill can be made out to none of them.
        /// </summary>
        public int? PatientId { get; set; }
        public int? CompanyId { get; set; }
        public int? DoctorId { get; set; }
        public DateTime Date { get; set; }
        public decimal Total { get; set; }
        public decimal Discount { get; set; }
        public decimal CompanyShare { get; set; }
        public string Note { get; set; }
        public Patient Patient { get; set; }
        public Company Company { get; set; }
        public Doctor Doctor { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public ClinicStock ClinicStock { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public ClinicBranch ClinicBranch { get; set; }
        /// <summary>
        /// These four lists are not initialized, so they are null until they are loaded or
        /// assigned.
        /// </summary>
        public List<SalesBillItem> SalesBillItem { get; set; }
        public List<SalesBillReceipt> SalesBillReceipt { get; set; }
        public List<SalesBillConsumable> SalesBillConsumable { get; set; }
        public List<ReturnedSalesBill> ReturnedSalesBill { get; set; }
    }
    /// <summary>
    /// Inherits DrugUnitId, Quantity, ClinicId, ClinicStockId, Date and Price from Consumable, and
    /// adds its key and SalesBillId.
    /// </summary>
    public class SalesBillConsumable : Consumable
    {
        public int SalesBillConsumableId { get; set; }
        public int SalesBillId { get; set; }
    }
    public class SalesBillItem : StockItem
    {
        public int SalesBillItemId { get; set; }
        public int SalesBillId { get; set; }
        public decimal Price { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public DrugUnit DrugUnit { get; set; }
    }
    public class SalesBillReceipt
    {
        public int SalesBillReceiptId { get; set; }
        public int SalesBillId { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// Each receipt stores its own payment method, so one bill can be paid in parts by
        /// different methods.
        /// </summary>
        public PaymentMethodEnum PaymentMethod { get; set; }
    }
}
