using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.PatientSection;
using HealthyPlusModel.PatientSection.Lookup;

namespace HealthyPlusModel.StockTransactionSection.Sales
{
    public class ReturnedSalesBill
    {
        public int ReturnedSalesBillId { get; set; }
        public int SalesBillId { get; set; }
    }
    public class ReturnedSalesBillItem { }
    public class SalesBill
    {
        public int SalesBillId { get; set; }
        public int ClinicId { get; set; }
        public int PatientId { get; set; }
        public int? CompanyId { get; set; }
        public DateTime Date { get; set; }
        public decimal Total { get; set; }
        public decimal Discount { get; set; }
        public Patient Patient { get; set; }
        public Company Company { get; set; }
        public Doctor Doctor { get; set; }
        public ClinicStock ClinicStock { get; set; }
        public ClinicBranch ClinicBranch { get; set; }
        public List<SalesBillItem> SalesBillItem { get; set; }
        public List<SalesBillReceipt> SalesBillReceipt { get; set; }
        public List<SalesBillConsumable> SalesBillConsumable { get; set; }
        public List<ReturnedSalesBill> ReturnedSalesBill { get; set; }
    }
    public class SalesBillConsumable
    {
        public int SalesBillConsumableId { get; set; }
        public int SalesBillId { get; set; }
    }
    public class SalesBillItem
    {
        public int SalesBillItemId { get; set; }
        public int SalesBillId { get; set; }
    }
    public class SalesBillReceipt
    {
        public int SalesBillReceiptId { get; set; }
        public int SalesBillId { get; set; }
    }
}
