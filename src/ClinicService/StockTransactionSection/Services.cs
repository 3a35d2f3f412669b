/*
 * Declares three empty service interfaces and matching classes that carry no behaviour.
 */
namespace ClinicService.StockTransactionSection
{
    public interface IOrderRequestService { }
    public interface IStockConsumptionService { }
    public interface IStockDocumentClassificationService { }
    public class OrderRequestService : IOrderRequestService { }
    public class StockConsumptionService : IStockConsumptionService { }
    public class StockDocumentClassificationService : IStockDocumentClassificationService { }
}
