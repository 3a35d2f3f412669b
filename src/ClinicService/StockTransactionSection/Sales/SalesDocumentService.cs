/*
 * Makes saving a stock document also rewrite its cash. Insert and Edit hand Save a Write callback,
 * so Prepare, the stock moves and the balance check run around the entity write inside one
 * transaction. Write maps the view model onto a new or found entity, lets Fill replace the child
 * lists and saves to get the key. It then deletes every cash movement of this type for that key
 * and adds one per Payments entry. Delete removes the cash after the base delete has succeeded.
 */
using AutoMapper;
using ClinicModel.StockTransactionSection;
using ClinicService.ClinicSection.Helper;
using ClinicService.StockTransactionSection.Helper;
using HealthyPlusCore.Enums;
using HealthyPlusModel;

namespace ClinicService.StockTransactionSection.Sales
{
    /// <summary>
    /// A stock document that also moves cash: inside the document's transaction the service writes the
    /// entity itself and replaces its cash movements with the ones Payments names.
    /// </summary>
    public abstract class SalesDocumentService<TEntity, TViewModel, TSearch>(ClinicDbContext db, IMapper mapper, IStockTransactionHelper stock,
        IMoneyTransactionHelper money, StockTransactionTypeEnum type, MoneyTransactionTypeEnum moneyType)
        : StockDocumentService<TEntity, TViewModel, TSearch>(db, mapper, stock, type) where TEntity : class, new() where TSearch : StockSearchModel
    {
        /// <summary>
        /// Each tuple becomes one money.Add call for the saved key.
        /// </summary>
        protected abstract Task<IEnumerable<(int ClinicBranchId, decimal Amount, PaymentMethodEnum PaymentMethod, DateTime Date)>> Payments(TEntity entity);

        protected virtual void Fill(TEntity entity, TViewModel model)
        {
        }

        public override Task<TViewModel> Insert(TViewModel model, int clinicId, string clinicUserId)
        {
            // Zeroing the key makes Write add a new entity instead of looking one up.
            typeof(TViewModel).GetProperty(KeyName).SetValue(model, 0);
            return Save(model, clinicId, clinicUserId, () => Write(model, clinicId, clinicUserId));
        }

        public override Task<TViewModel> Edit(TViewModel model, int clinicId, string clinicUserId)
        {
            // Edit keeps the key; Write then finds the entity within the clinic and returns
            // default if it is not found.
            return Save(model, clinicId, clinicUserId, () => Write(model, clinicId, clinicUserId));
        }

        public override async Task<bool> Delete(int id, int clinicId, string clinicUserId)
        {
            if (!await base.Delete(id, clinicId, clinicUserId))
                return false;
            // Runs after the base delete has committed its transaction, so this removal is not
            // part of it.
            await money.Remove(moneyType, id, clinicId);
            return true;
        }

        public async Task<T> Insert<T>(TViewModel model, int clinicId, string clinicUserId)
        {
            return (T)(object)await Insert(model, clinicId, clinicUserId);
        }

        public async Task<T> Edit<T>(TViewModel model, int clinicId, string clinicUserId)
        {
            return (T)(object)await Edit(model, clinicId, clinicUserId);
        }

        public async Task<T> GetById<T>(int id, int clinicId, string clinicUserId)
        {
            return (T)(object)await GetById(id, clinicId, clinicUserId);
        }

        private async Task<TViewModel> Write(TViewModel model, int clinicId, string clinicUserId)
        {
            var id = Value<int>(model, KeyName);
            // A key of 0 adds a new entity; any other key is looked up in this clinic.
            var entity = id == 0 ? db.Add(new TEntity()).Entity : await Find(id, clinicId);
            if (entity == null)
                return default;
            mapper.Map(model, entity);
            // ClinicId is set by name after mapping, so no value coming from the model can place
            // the entity in another clinic.
            db.Entry(entity).Property("ClinicId").CurrentValue = clinicId;
            Fill(entity, model);
            // Saving first gives a new entity its generated key, which the cash movements below
            // refer to.
            await db.SaveChangesAsync();
            id = (int)db.Entry(entity).Property(KeyName).CurrentValue;
            // Old cash movements are removed before the new ones are added, so an edit never
            // leaves both. Any failed add returns default, and Save then does not commit.
            await money.Remove(moneyType, id, clinicId);
            foreach (var pay in await Payments(entity))
            {
                if (await money.Add(moneyType, id, pay.Amount, pay.PaymentMethod, pay.ClinicBranchId, null, pay.Date, clinicId, clinicUserId) == null)
                    return default;
            }
            return mapper.Map<TViewModel>(entity);
        }
    }
}
