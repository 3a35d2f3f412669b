namespace ClinicService.StockTransactionSection.Invoice
{
    public interface IPurchaseInvoiceService { }
    public interface IReturnedPurchaseInvoiceService { }
    public class PurchaseInvoiceService : IPurchaseInvoiceService { }
    public class ReturnedPurchaseInvoiceService : IReturnedPurchaseInvoiceService { }
}
