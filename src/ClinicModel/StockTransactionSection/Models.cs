namespace ClinicModel.StockTransactionSection
{
    public class OrderRequestItemViewModel { }
    public class OrderRequestViewModel { }
    public class StockDocumentClassificationViewModel { }
    public class StockIncomingItemViewModel { }
    public class StockIncomingSearchModel { }
    public class StockIncomingViewModel { }
    public class StockOutcomingItemViewModel { }
    public class StockOutcomingSearchModel { }
    public class StockOutcomingViewModel { }
    public class StockTransactionReportSearchModel { }
    public class StockTransferItemViewModel { }
    public class StockTransferSearchModel { }
    public class StockTransferViewModel { }
    public class TotalWithdrawalsSearchModel { }
}
