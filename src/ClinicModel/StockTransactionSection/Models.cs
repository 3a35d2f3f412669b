using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;

namespace ClinicModel.StockTransactionSection
{
    public class OrderRequestItemViewModel { }
    public class OrderRequestViewModel { }
    public class StockDocumentClassificationViewModel { }
    public class StockDocumentViewModel
    {
        public int ClinicStockId { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
    }
    public class StockItemViewModel
    {
        public int DrugUnitId { get; set; }
        public decimal Quantity { get; set; }
    }
    public class ConsumableViewModel : StockItemViewModel
    {
        public int ClinicStockId { get; set; }
        public DateTime Date { get; set; }
        public decimal Price { get; set; }
    }
    public class StockIncomingItemViewModel : StockItemViewModel { }
    public class StockOutcomingItemViewModel : StockItemViewModel { }
    public class StockTransferItemViewModel : StockItemViewModel { }
    public class StockIncomingViewModel : StockDocumentViewModel
    {
        public int StockIncomingId { get; set; }
        public List<StockIncomingItemViewModel> StockIncomingItem { get; set; } = new();
    }
    public class StockOutcomingViewModel : StockDocumentViewModel
    {
        public int StockOutcomingId { get; set; }
        public List<StockOutcomingItemViewModel> StockOutcomingItem { get; set; } = new();
    }
    public class StockTransferViewModel
    {
        public int StockTransferId { get; set; }
        public int FromClinicStockId { get; set; }
        public int ToClinicStockId { get; set; }
        public bool IsExternal { get; set; }
        public StockTransferStatusEnum Status { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
        public List<StockTransferItemViewModel> StockTransferItem { get; set; } = new();
    }
    public class StockSearchModel : BaseSearchModel
    {
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public int? ClinicStockId { get; set; }
    }
    public class StockIncomingSearchModel : StockSearchModel { }
    public class StockOutcomingSearchModel : StockSearchModel { }
    public class StockTransferSearchModel : StockSearchModel { }
    public class TotalWithdrawalsSearchModel : StockSearchModel
    {
        public int? DrugId { get; set; }
    }
    public class StockTransactionReportSearchModel : TotalWithdrawalsSearchModel
    {
        public int? ClinicBranchId { get; set; }
        public int? DrugUnitId { get; set; }
    }
    public class StockDrugViewModel
    {
        public int ClinicStockId { get; set; }
        public string ClinicStockName { get; set; }
        public string DrugName { get; set; }
        public int DrugUnitId { get; set; }
        public string UnitName { get; set; }
        public decimal Quantity { get; set; }
        public decimal Value { get; set; }
    }
    public class StockTransactionLogViewModel : StockDrugViewModel
    {
        public StockTransactionTypeEnum TransactionType { get; set; }
        public int SourceId { get; set; }
        public DateTime Date { get; set; }
        public decimal Balance { get; set; }
    }
}
