using HealthyPlusCore.Enums;

namespace ClinicModel.StockTransactionSection.Sales
{
    public class ReturnedSalesBillItemViewModel : StockItemViewModel
    {
        public int SalesBillItemId { get; set; }
        public decimal Price { get; set; }
    }
    public class ReturnedSalesBillSearchModel : StockSearchModel { }
    public class ReturnedSalesBillViewModel : StockDocumentViewModel
    {
        public int ReturnedSalesBillId { get; set; }
        public int SalesBillId { get; set; }
        public decimal Total { get; set; }
        public PaymentMethodEnum PaymentMethod { get; set; }
        public List<ReturnedSalesBillItemViewModel> ReturnedSalesBillItem { get; set; } = new();
    }
    public class SalesBillConsumableViewModel { }
    public class SalesBillItemViewModel : StockItemViewModel
    {
        public int SalesBillItemId { get; set; }
        public decimal Price { get; set; }
        public string DrugName { get; set; }
        public string UnitName { get; set; }
        public decimal ReturnableQuantity { get; set; }
    }
    public class SalesBillReceiptViewModel
    {
        public decimal Amount { get; set; }
        public PaymentMethodEnum PaymentMethod { get; set; }
    }
    public class SalesBillSearchModel : StockSearchModel { }
    public class SalesBillViewModel : StockDocumentViewModel
    {
        public int SalesBillId { get; set; }
        public int ClinicBranchId { get; set; }
        public int Code { get; set; }
        public int? PatientId { get; set; }
        public string Patient { get; set; }
        public int? PatientCompanyId { get; set; }
        public int? CompanyId { get; set; }
        public int? DoctorId { get; set; }
        public decimal Total { get; set; }
        public decimal Discount { get; set; }
        public decimal CompanyShare { get; set; }
        public decimal FinalTotal { get; set; }
        public List<SalesBillItemViewModel> SalesBillItem { get; set; } = new();
        public List<SalesBillReceiptViewModel> SalesBillReceipt { get; set; } = new();
    }
    public class SalesBillRecordViewModel
    {
        public int SalesBillId { get; set; }
        public int Code { get; set; }
        public DateTime Date { get; set; }
        public string Patient { get; set; }
        public decimal Total { get; set; }
        public decimal Discount { get; set; }
        public decimal CompanyShare { get; set; }
        public decimal Paid { get; set; }
        public decimal Returned { get; set; }
        public decimal Remaining { get; set; }
    }
}
