/*
 * Gives stock documents a common save, delete and search. Save opens a transaction, runs Prepare,
 * removes the document's old movements and calls the save it is given. It then records each Moves
 * entry inward or outward, dated with the saved document, and checks balances. Any failure returns
 * default before the commit, so disposing the transaction rolls everything back. The key, Date and
 * ClinicStockId are read by name through reflection and EF.Property, so the entities and view
 * models must have them.
 */
using System.Linq.Expressions;
using AutoMapper;
using ClinicModel.StockTransactionSection;
using ClinicService.StockTransactionSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.StockTransactionSection
{
    /// <summary>
    /// Base of every stock document (entity with a Date, a list "&lt;Entity&gt;Item" and a stock):
    /// saving one replaces its old movements with new ones and deleting one reverses them, each in one
    /// database transaction that commits only while every balance stays at or above zero.
    /// </summary>
    public abstract class StockDocumentService<TEntity, TViewModel, TSearch>(ClinicDbContext db, IMapper mapper, IStockTransactionHelper stock, StockTransactionTypeEnum type)
        : BaseBusinessService<TEntity, TViewModel>(db, mapper) where TEntity : class where TSearch : StockSearchModel
    {
        /// <summary>
        /// Called on the saved view model, so ids and stock are the stored values.
        /// </summary>
        protected abstract IEnumerable<(int ClinicStockId, StockItemViewModel Item, bool In)> Moves(TViewModel model);

        protected virtual Task<bool> Prepare(TViewModel model, int clinicId)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// The default filter reads a ClinicStockId column; override it for documents whose stock
        /// is found another way.
        /// </summary>
        protected virtual Expression<Func<TEntity, bool>> AtStock(int clinicStockId)
        {
            return e => EF.Property<int>(e, "ClinicStockId") == clinicStockId;
        }

        protected override IQueryable<TEntity> Query(int clinicId)
        {
            // The items are included by naming convention, so StockIncoming loads
            // StockIncomingItem.
            return base.Query(clinicId).Include(typeof(TEntity).Name + "Item");
        }

        protected static T Value<T>(TViewModel model, string name)
        {
            // Reads a property by name; a missing name or a mismatched type throws at run time.
            return (T)typeof(TViewModel).GetProperty(name).GetValue(model);
        }

        public override Task<TViewModel> Insert(TViewModel model, int clinicId, string clinicUserId)
        {
            // With the key at 0, the base insert creates a new row.
            typeof(TViewModel).GetProperty(KeyName).SetValue(model, 0);
            return Save(model, clinicId, clinicUserId, () => base.Insert(model, clinicId, clinicUserId));
        }

        public override Task<TViewModel> Edit(TViewModel model, int clinicId, string clinicUserId)
        {
            return Save(model, clinicId, clinicUserId, () => base.Edit(model, clinicId, clinicUserId));
        }

        public override async Task<bool> Delete(int id, int clinicId, string clinicUserId)
        {
            await using var transaction = await db.Database.BeginTransactionAsync();
            // Stock is removed before the entity. If the delete fails or a balance goes negative,
            // the method returns without committing, and disposal rolls back both steps.
            await stock.Remove(type, id, clinicId);
            if (!await base.Delete(id, clinicId, clinicUserId) || !await stock.Balanced(clinicId))
                return false;
            await transaction.CommitAsync();
            return true;
        }

        public async Task<SearchResponseViewModel> Search(TSearch model, int clinicId, string clinicUserId)
        {
            var query = Query(clinicId);
            if (model.DateFrom != null)
                query = query.Where(e => EF.Property<DateTime>(e, "Date") >= model.DateFrom);
            if (model.DateTo != null)
                query = query.Where(e => EF.Property<DateTime>(e, "Date") <= model.DateTo);
            if (model.ClinicStockId != null)
                query = query.Where(AtStock(model.ClinicStockId.Value));
            // Orders by date, newest first, then by key, so documents on the same date keep a
            // fixed order.
            return await Page(query.OrderByDescending(e => EF.Property<DateTime>(e, "Date")).ThenByDescending(e => EF.Property<int>(e, KeyName)), model);
        }

        protected async Task<TViewModel> Save(TViewModel model, int clinicId, string clinicUserId, Func<Task<TViewModel>> save)
        {
            await using var transaction = await db.Database.BeginTransactionAsync();
            if (!await Prepare(model, clinicId))
                return default;
            // Old movements go first so they do not count twice when the new moves and balances
            // are checked; for a new document the key is 0.
            await stock.Remove(type, Value<int>(model, KeyName), clinicId);
            var saved = await save();
            if (saved == null)
                return default;
            // The key is read from the saved model because an insert generates it.
            var id = Value<int>(saved, KeyName);
            var date = Value<DateTime>(saved, "Date");
            foreach (var (clinicStockId, item, inward) in Moves(saved))
            {
                if (!await (inward ? stock.In(type, id, clinicStockId, item.DrugUnitId, item.Quantity, date, clinicId, clinicUserId)
                        : stock.Out(type, id, clinicStockId, item.DrugUnitId, item.Quantity, date, clinicId, clinicUserId)))
                    return default;
            }
            // Checked once after all moves, so a document may pass through a negative balance
            // midway as long as none stays below zero.
            if (!await stock.Balanced(clinicId))
                return default;
            await transaction.CommitAsync();
            return saved;
        }
    }
}
