/*
 * Stock outgoing documents: each item leaves the document's stock through the inherited save.
 * TotalWithdrawals reports the quantity withdrawn per drug unit.
 */
using AutoMapper;
using ClinicModel.StockTransactionSection;
using ClinicService.StockTransactionSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.StockTransactionSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.StockTransactionSection
{
    public interface IStockOutcomingService : IBaseBusinessService<StockOutcoming, StockOutcomingViewModel>
    {
        Task<SearchResponseViewModel> Search(StockOutcomingSearchModel model, int clinicId, string clinicUserId);
        Task<List<StockDrugViewModel>> TotalWithdrawals(TotalWithdrawalsSearchModel model, int clinicId, string clinicUserId);
    }

    public class StockOutcomingService(ClinicDbContext db, IMapper mapper, IStockTransactionHelper stock)
        : StockDocumentService<StockOutcoming, StockOutcomingViewModel, StockOutcomingSearchModel>(db, mapper, stock, StockTransactionTypeEnum.StockOutcoming), IStockOutcomingService
    {
        protected override IEnumerable<(int, StockItemViewModel, bool)> Moves(StockOutcomingViewModel model)
        {
            // The false flag records every item as an outward move from the document's stock.
            return model.StockOutcomingItem.Select(i => (model.ClinicStockId, (StockItemViewModel)i, false));
        }

        public Task<List<StockDrugViewModel>> TotalWithdrawals(TotalWithdrawalsSearchModel model, int clinicId, string clinicUserId)
        {
            // Only StockOutcoming movements count, and each null filter is skipped. Rows are
            // grouped per drug unit with its drug and unit names and ordered by drug name. The
            // summed quantities are negated, so movements of -3 and -2 report 5.
            return db.Set<StockTransaction>()
                .Where(t => t.ClinicId == clinicId && t.TransactionType == StockTransactionTypeEnum.StockOutcoming && (model.DateFrom == null || t.Date >= model.DateFrom)
                    && (model.DateTo == null || t.Date <= model.DateTo) && (model.ClinicStockId == null || t.ClinicStockId == model.ClinicStockId)
                    && (model.DrugId == null || t.DrugUnit.DrugId == model.DrugId))
                .GroupBy(t => new { t.DrugUnitId, DrugName = t.DrugUnit.Drug.Name, UnitName = t.DrugUnit.Unit.Name }).OrderBy(g => g.Key.DrugName)
                .Select(g => new StockDrugViewModel { DrugName = g.Key.DrugName, DrugUnitId = g.Key.DrugUnitId, UnitName = g.Key.UnitName, Quantity = -g.Sum(t => t.Quantity) })
                .ToListAsync();
        }
    }
}
