namespace ClinicService.StockTransactionSection.Helper
{
    public interface IPurchaseInvoiceHelper { }
    public interface ISalesBillHelper { }
    public class PurchaseInvoiceHelper : IPurchaseInvoiceHelper { }
    public class SalesBillHelper : ISalesBillHelper { }
}
