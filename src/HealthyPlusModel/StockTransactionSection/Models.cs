namespace HealthyPlusModel.StockTransactionSection
{
    public class OrderRequest { }
    public class OrderRequestItem { }
    public class StockDocumentClassification { }
    public class StockIncoming { }
    public class StockIncomingItem { }
    public class StockOutcoming { }
    public class StockOutcomingItem { }
    public class StockTransfer { }
    public class StockTransferItem { }
}
