namespace ClinicService.StockTransactionSection.Helper
{
    public interface IPurchaseInvoiceHelper { }
    public interface ISalesBillHelper { }
    public interface IStockTransactionHelper { }
    public class PurchaseInvoiceHelper : IPurchaseInvoiceHelper { }
    public class SalesBillHelper : ISalesBillHelper { }
    public class StockTransactionHelper : IStockTransactionHelper { }
}
