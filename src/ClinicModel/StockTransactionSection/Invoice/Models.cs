using ClinicModel.StockTransactionSection;

namespace ClinicModel.StockTransactionSection.Invoice
{
    public class PurchaseInvoiceItemViewModel : StockItemViewModel
    {
        public int PurchaseInvoiceItemId { get; set; }
        public decimal Price { get; set; }
        public decimal ReturnableQuantity { get; set; }
    }
    public class PurchaseInvoiceSearchModel : StockSearchModel { }
    public class PurchaseInvoiceViewModel : StockDocumentViewModel
    {
        public int PurchaseInvoiceId { get; set; }
        public int ClinicBranchId { get; set; }
        public int Code { get; set; }
        public decimal Total { get; set; }
        public List<PurchaseInvoiceItemViewModel> PurchaseInvoiceItem { get; set; } = new();
    }
    public class ReturnedPurchaseInvoiceItemViewModel : StockItemViewModel
    {
        public int PurchaseInvoiceItemId { get; set; }
        public decimal Price { get; set; }
    }
    public class ReturnedPurchaseInvoiceSearchModel : StockSearchModel { }
    public class ReturnedPurchaseInvoiceViewModel : StockDocumentViewModel
    {
        public int ReturnedPurchaseInvoiceId { get; set; }
        public int PurchaseInvoiceId { get; set; }
        public decimal Total { get; set; }
        public List<ReturnedPurchaseInvoiceItemViewModel> ReturnedPurchaseInvoiceItem { get; set; } = new();
    }
}
