/*
 * Base for consumable lines that hang off a parent record of type TParent. Each line moves its
 * drug unit out of its stock, takes its date from the parent and takes its price from the drug
 * unit.
 */
using AutoMapper;
using ClinicModel.StockTransactionSection;
using ClinicService.StockTransactionSection.Helper;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.DrugSection;
using HealthyPlusModel.StockTransactionSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.StockTransactionSection
{
    public abstract class ConsumableService<TEntity, TViewModel, TParent>(ClinicDbContext db, IMapper mapper, IStockTransactionHelper stock, StockTransactionTypeEnum type)
        : StockDocumentService<TEntity, TViewModel, StockSearchModel>(db, mapper, stock, type) where TEntity : Consumable where TViewModel : ConsumableViewModel where TParent : class
    {
        /// <summary>
        /// The key is read by name through EF.Property on both the parent and the consumable, so
        /// both must carry a property of that name.
        /// </summary>
        private static readonly string ParentKey = typeof(TParent).Name + "Id";

        protected override IQueryable<TEntity> Query(int clinicId) => db.Set<TEntity>().Where(e => e.ClinicId == clinicId);

        protected override IEnumerable<(int, StockItemViewModel, bool)> Moves(TViewModel model) => [(model.ClinicStockId, model, false)];

        private IQueryable<TParent> Parent(int id) => db.Set<TParent>().Where(p => EF.Property<int>(p, ParentKey) == id);

        protected override async Task<bool> Prepare(TViewModel model, int clinicId)
        {
            // The parent is looked up only within the clinic. When it is missing, Date gets its
            // default and Prepare fails.
            var date = await Parent(Value<int>(model, ParentKey)).Where(p => EF.Property<int>(p, "ClinicId") == clinicId)
                .Select(p => (DateTime?)EF.Property<DateTime>(p, "Date")).FirstOrDefaultAsync();
            model.Date = date ?? default;
            // Price is the drug unit's current price, or the default when the unit is unknown.
            model.Price = await db.Set<DrugUnit>().Where(u => u.DrugUnitId == model.DrugUnitId).Select(u => u.Price).FirstOrDefaultAsync();
            return date != null;
        }

        /// <summary>
        /// Returns false when no parent has that id. Otherwise one update statement re-prices every
        /// line of the parent, and a row count is never negative, so the result rests only on the
        /// parent check.
        /// </summary>
        public async Task<bool> UpdatePrices(int id) => await Parent(id).AnyAsync() && await db.Set<TEntity>().Where(e => EF.Property<int>(e, ParentKey) == id)
            .ExecuteUpdateAsync(s => s.SetProperty(e => e.Price, e => db.Set<DrugUnit>().Where(u => u.DrugUnitId == e.DrugUnitId).Select(u => u.Price).First())) >= 0;
    }
}
