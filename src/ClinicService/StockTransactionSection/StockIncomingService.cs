/*
 * Stock incoming documents: each item is recorded as an inward move into the document's stock.
 * Save, delete and search come from StockDocumentService.
 */
using AutoMapper;
using ClinicModel.StockTransactionSection;
using ClinicService.StockTransactionSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.StockTransactionSection;

namespace ClinicService.StockTransactionSection
{
    public interface IStockIncomingService : IBaseBusinessService<StockIncoming, StockIncomingViewModel>
    {
        Task<SearchResponseViewModel> Search(StockIncomingSearchModel model, int clinicId, string clinicUserId);
    }

    public class StockIncomingService(ClinicDbContext db, IMapper mapper, IStockTransactionHelper stock)
        : StockDocumentService<StockIncoming, StockIncomingViewModel, StockIncomingSearchModel>(db, mapper, stock, StockTransactionTypeEnum.StockIncoming), IStockIncomingService
    {
        protected override IEnumerable<(int, StockItemViewModel, bool)> Moves(StockIncomingViewModel model)
        {
            // The true flag raises the balance of each item's drug unit in the document's
            // ClinicStockId when the document is saved.
            return model.StockIncomingItem.Select(i => (model.ClinicStockId, (StockItemViewModel)i, true));
        }
    }
}
