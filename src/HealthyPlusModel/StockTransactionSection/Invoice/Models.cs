namespace HealthyPlusModel.StockTransactionSection.Invoice
{
    public class PurchaseInvoice { }
    public class PurchaseInvoiceItem { }
    public class ReturnedPurchaseInvoice { }
    public class ReturnedPurchaseInvoiceItem { }
}
