/*
 * Declares an empty helper interface and a class implementing it.
 */
namespace ClinicService.StockTransactionSection.Helper
{
    public interface IPurchaseInvoiceHelper { }
    public class PurchaseInvoiceHelper : IPurchaseInvoiceHelper { }
}
