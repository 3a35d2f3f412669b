namespace HealthyPlusModel.StockTransactionSection.Invoice
{
    public class PurchaseInvoice
    {
        public int PurchaseInvoiceId { get; set; }
        public int ClinicId { get; set; }
        public int ClinicBranchId { get; set; }
        public int ClinicStockId { get; set; }
        public int Code { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
        public decimal Total { get; set; }
        public List<PurchaseInvoiceItem> PurchaseInvoiceItem { get; set; } = new();
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }
    public class PurchaseInvoiceItem
    {
        public int PurchaseInvoiceItemId { get; set; }
        public int PurchaseInvoiceId { get; set; }
        public int DrugUnitId { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
    }
    public class ReturnedPurchaseInvoice
    {
        public int ReturnedPurchaseInvoiceId { get; set; }
        public int ClinicId { get; set; }
        public int PurchaseInvoiceId { get; set; }
        public int ClinicStockId { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
        public decimal Total { get; set; }
        public List<ReturnedPurchaseInvoiceItem> ReturnedPurchaseInvoiceItem { get; set; } = new();
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }
    public class ReturnedPurchaseInvoiceItem
    {
        public int ReturnedPurchaseInvoiceItemId { get; set; }
        public int ReturnedPurchaseInvoiceId { get; set; }
        public int PurchaseInvoiceItemId { get; set; }
        public int DrugUnitId { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
    }
}
