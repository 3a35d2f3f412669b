namespace ClinicModel.StockTransactionSection.Invoice
{
    public class PurchaseInvoiceItemViewModel { }
    public class PurchaseInvoiceSearchModel { }
    public class PurchaseInvoiceViewModel { }
    public class ReturnedPurchaseInvoiceItemViewModel { }
    public class ReturnedPurchaseInvoiceSearchModel { }
    public class ReturnedPurchaseInvoiceViewModel { }
}
