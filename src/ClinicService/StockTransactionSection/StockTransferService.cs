/*
 * Keeps stock transfers between the stocks of one clinic and describes, for each transfer, the
 * stock movements it causes. Prepare looks up the branches of the two stocks to set IsExternal and
 * the starting status, and it refuses a transfer whose stocks are not two distinct stocks of the
 * clinic. Once an external transfer is accepted or rejected it counts as settled, and after that
 * it can't be edited or deleted. ChangeStockTransferStatus is the one path from Pending to
 * Accepted or Rejected: it saves the new status through Save, so Moves then reports the goods
 * coming in.
 */
using System.Linq.Expressions;
using AutoMapper;
using ClinicModel.StockTransactionSection;
using ClinicService.StockTransactionSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.StockTransactionSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.StockTransactionSection
{
    /// <summary>
    /// Service contract for stock transfers; each generic member returns its result cast to T.
    /// </summary>
    public interface IStockTransferService : IBaseBusinessService<StockTransfer, StockTransferViewModel>
    {
        Task<SearchResponseViewModel> Search(StockTransferSearchModel model, int clinicId, string clinicUserId);
        Task<T> Insert<T>(StockTransferViewModel model, int clinicId, string clinicUserId);
        Task<T> Edit<T>(StockTransferViewModel model, int clinicId, string clinicUserId);
        Task<T> GetById<T>(int id, int clinicId, string clinicUserId);
        Task<T> GetExternalTransferById<T>(int id, int clinicId, string clinicUserId);
        Task<T> ChangeStockTransferStatus<T>(StockTransferViewModel model, int clinicId, string clinicUserId);
    }

    /// <summary>
    /// A transfer takes its goods out of the sending stock at once. Between stocks of one branch it also
    /// moves them in at once (Accepted); to another branch it stays Pending until the receiver accepts it
    /// (goods move in) or rejects it (goods go back to the sender).
    /// </summary>
    public class StockTransferService(ClinicDbContext db, IMapper mapper, IStockTransactionHelper helper)
        : StockDocumentService<StockTransfer, StockTransferViewModel, StockTransferSearchModel>(db, mapper, helper, StockTransactionTypeEnum.StockTransfer), IStockTransferService
    {
        /// <summary>
        /// Yields (stock id, item, flag) for each item, with false for taking it out of the sender
        /// and true for putting it in. With two items, an internal transfer gives four tuples and a
        /// pending one gives two. A rejected transfer gives the out-move and then the in-move to
        /// FromClinicStockId, so the sender's stock nets to zero.
        /// </summary>
        protected override IEnumerable<(int, StockItemViewModel, bool)> Moves(StockTransferViewModel model)
        {
            foreach (var item in model.StockTransferItem)
            {
                yield return (model.FromClinicStockId, item, false);
                if (model.Status != StockTransferStatusEnum.Pending)
                    yield return (model.Status == StockTransferStatusEnum.Accepted ? model.ToClinicStockId : model.FromClinicStockId, item, true);
            }
        }

        protected override async Task<bool> Prepare(StockTransferViewModel model, int clinicId)
        {
            // Filtering by clinicId means a stock of another clinic is never found. If From and To
            // are the same stock, only one row comes back.
            var branches = await db.Set<ClinicStock>().Where(s => s.ClinicId == clinicId && (s.ClinicStockId == model.FromClinicStockId || s.ClinicStockId == model.ToClinicStockId))
                .Select(s => s.ClinicBranchId).ToListAsync();
            // Fewer than two rows (same stock, or a foreign or unknown stock) or a settled
            // external transfer rejects the save.
            if (branches.Count != 2 || await Settled(model.StockTransferId))
                return false;
            model.IsExternal = branches[0] != branches[1];
            // The status is always set here, so a status sent by the client has no effect on
            // insert or edit. Only ChangeStockTransferStatus moves it on.
            model.Status = model.IsExternal ? StockTransferStatusEnum.Pending : StockTransferStatusEnum.Accepted;
            return true;
        }

        public override async Task<bool> Delete(int id, int clinicId, string clinicUserId)
        {
            // A settled transfer is refused before the base delete is reached.
            return !await Settled(id) && await base.Delete(id, clinicId, clinicUserId);
        }

        private Task<bool> Settled(int id)
        {
            // True only for an existing external transfer that is no longer Pending. Internal
            // transfers and unknown ids give false.
            return db.Set<StockTransfer>().AnyAsync(t => t.StockTransferId == id && t.IsExternal && t.Status != StockTransferStatusEnum.Pending);
        }

        protected override Expression<Func<StockTransfer, bool>> AtStock(int clinicStockId)
        {
            // A transfer belongs to a stock on either side, as sender or receiver.
            return t => t.FromClinicStockId == clinicStockId || t.ToClinicStockId == clinicStockId;
        }

        public async Task<T> Insert<T>(StockTransferViewModel model, int clinicId, string clinicUserId)
        {
            // The cast through object converts nothing, so T has to be the runtime type of the
            // base result.
            return (T)(object)await Insert(model, clinicId, clinicUserId);
        }

        public async Task<T> Edit<T>(StockTransferViewModel model, int clinicId, string clinicUserId)
        {
            return (T)(object)await Edit(model, clinicId, clinicUserId);
        }

        public async Task<T> GetById<T>(int id, int clinicId, string clinicUserId)
        {
            return (T)(object)await GetById(id, clinicId, clinicUserId);
        }

        public async Task<T> GetExternalTransferById<T>(int id, int clinicId, string clinicUserId)
        {
            var transfer = await GetById(id, clinicId, clinicUserId);
            // An internal or missing transfer gives null.
            return (T)(object)(transfer?.IsExternal == true ? transfer : null);
        }

        public async Task<T> ChangeStockTransferStatus<T>(StockTransferViewModel model, int clinicId, string clinicUserId)
        {
            var transfer = await Find(model.StockTransferId, clinicId);
            // Works only on a pending external transfer, and only toward Accepted or Rejected. Any
            // other case returns default with no change.
            if (transfer?.IsExternal != true || transfer.Status != StockTransferStatusEnum.Pending
                || model.Status is not (StockTransferStatusEnum.Accepted or StockTransferStatusEnum.Rejected))
                return default;
            // The status is set before mapping, so the model given to Save carries the new status
            // and Moves yields the in-move.
            transfer.Status = model.Status;
            Stamp(db.Entry(transfer), "Modified", clinicUserId);
            return (T)(object)await Save(mapper.Map<StockTransferViewModel>(transfer), clinicId, clinicUserId, async () =>
            {
                // The callback commits the tracked status change and the stamp, then returns the
                // transfer as a view model.
                await db.SaveChangesAsync();
                return mapper.Map<StockTransferViewModel>(transfer);
            });
        }
    }
}
