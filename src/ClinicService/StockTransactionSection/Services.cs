namespace ClinicService.StockTransactionSection
{
    public interface IOrderRequestService { }
    public interface IStockConsumptionService { }
    public interface IStockDocumentClassificationService { }
    public interface IStockIncomingService { }
    public interface IStockOutcomingService { }
    public interface IStockTransactionReportService { }
    public interface IStockTransferService { }
    public class OrderRequestService : IOrderRequestService { }
    public class StockConsumptionService : IStockConsumptionService { }
    public class StockDocumentClassificationService : IStockDocumentClassificationService { }
    public class StockIncomingService : IStockIncomingService { }
    public class StockOutcomingService : IStockOutcomingService { }
    public class StockTransactionReportService : IStockTransactionReportService { }
    public class StockTransferService : IStockTransferService { }
}
