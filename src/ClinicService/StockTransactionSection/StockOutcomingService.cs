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
            return model.StockOutcomingItem.Select(i => (model.ClinicStockId, (StockItemViewModel)i, false));
        }

        public async Task<List<StockDrugViewModel>> TotalWithdrawals(TotalWithdrawalsSearchModel model, int clinicId, string clinicUserId)
        {
            var query = from o in db.Set<StockOutcoming>()
                        from i in o.StockOutcomingItem
                        join u in db.Set<HealthyPlusModel.DrugSection.DrugUnit>() on i.DrugUnitId equals u.DrugUnitId
                        where o.ClinicId == clinicId && (model.DateFrom == null || o.Date >= model.DateFrom) && (model.DateTo == null || o.Date <= model.DateTo)
                            && (model.ClinicStockId == null || o.ClinicStockId == model.ClinicStockId) && (model.DrugId == null || u.DrugId == model.DrugId)
                        group i.Quantity by new { u.DrugId, DrugName = u.Drug.Name, u.DrugUnitId, UnitName = u.Unit.Name } into g
                        orderby g.Key.DrugName, g.Key.DrugUnitId
                        select new StockDrugViewModel { DrugId = g.Key.DrugId, DrugName = g.Key.DrugName, DrugUnitId = g.Key.DrugUnitId, UnitName = g.Key.UnitName, Quantity = g.Sum() };
            return await query.ToListAsync();
        }
    }
}
