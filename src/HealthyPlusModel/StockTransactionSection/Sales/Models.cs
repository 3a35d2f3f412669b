using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.PatientSection;
using HealthyPlusModel.PatientSection.Lookup;

namespace HealthyPlusModel.StockTransactionSection.Sales
{
    public class ReturnedSalesBill { }
    public class ReturnedSalesBillItem { }
    public class SalesBill
    {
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
    public class SalesBillConsumable { }
    public class SalesBillItem { }
    public class SalesBillReceipt { }
}
