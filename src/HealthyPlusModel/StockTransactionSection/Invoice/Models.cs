/*
 * Entity classes for purchase invoices and returns against them. Both documents inherit clinic,
 * stock, date and note from StockDocument, and their lines inherit DrugUnitId and Quantity from
 * StockItem, each adding a Price. A return points to its PurchaseInvoiceId, and each returned line
 * names the PurchaseInvoiceItemId it takes back.
 */
namespace HealthyPlusModel.StockTransactionSection.Invoice
{
    public class PurchaseInvoice : StockDocument
    {
        public int PurchaseInvoiceId { get; set; }
        public int ClinicBranchId { get; set; }
        public int Code { get; set; }
        public decimal Total { get; set; }
        /// <summary>
        /// Starts empty, so lines can be added to a new invoice without a null check.
        /// </summary>
        public List<PurchaseInvoiceItem> PurchaseInvoiceItem { get; set; } = new();
    }
    public class PurchaseInvoiceItem : StockItem
    {
        public int PurchaseInvoiceItemId { get; set; }
        public int PurchaseInvoiceId { get; set; }
        public decimal Price { get; set; }
    }
    public class ReturnedPurchaseInvoice : StockDocument
    {
        public int ReturnedPurchaseInvoiceId { get; set; }
        public int PurchaseInvoiceId { get; set; }
        public decimal Total { get; set; }
        /// <summary>
        /// Starts empty, like the invoice's own line list.
        /// </summary>
        public List<ReturnedPurchaseInvoiceItem> ReturnedPurchaseInvoiceItem { get; set; } = new();
    }
    public class ReturnedPurchaseInvoiceItem : StockItem
    {
        public int ReturnedPurchaseInvoiceItemId { get; set; }
        public int ReturnedPurchaseInvoiceId { get; set; }
        public int PurchaseInvoiceItemId { get; set; }
        public decimal Price { get; set; }
    }
}
