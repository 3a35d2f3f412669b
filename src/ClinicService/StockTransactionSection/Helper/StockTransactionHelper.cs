/*
 * In and Out both go through Move and differ only in the sign stored. Remove undoes a document's
 * logged movements, and Balanced checks the clinic's balances before a commit.
 */
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.DrugSection;
using HealthyPlusModel.StockTransactionSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.StockTransactionSection.Helper
{
    public interface IStockTransactionHelper
    {
        Task<bool> In(StockTransactionTypeEnum type, int sourceId, int clinicStockId, int drugUnitId, decimal quantity, DateTime date, int clinicId, string clinicUserId);
        Task<bool> Out(StockTransactionTypeEnum type, int sourceId, int clinicStockId, int drugUnitId, decimal quantity, DateTime date, int clinicId, string clinicUserId);
        Task Remove(StockTransactionTypeEnum type, int sourceId, int clinicId);
        Task<bool> Balanced(int clinicId);
    }

    /// <summary>
    /// Every stock movement of every document goes through here: it keeps the balance of each clinic
    /// stock and drug unit and logs the movement. Inside one database transaction a document removes
    /// its old movements, adds its new ones (an Out that leaves the balance below zero is refused) and
    /// commits only when Balanced confirms that no balance of the clinic is below zero.
    /// </summary>
    public class StockTransactionHelper(ClinicDbContext db) : IStockTransactionHelper
    {
        public Task<bool> In(StockTransactionTypeEnum type, int sourceId, int clinicStockId, int drugUnitId, decimal quantity, DateTime date, int clinicId, string clinicUserId)
        {
            // A quantity of zero or less is refused through valid, so nothing is written.
            return Move(type, sourceId, clinicStockId, drugUnitId, quantity, quantity > 0, date, clinicId, clinicUserId);
        }

        public Task<bool> Out(StockTransactionTypeEnum type, int sourceId, int clinicStockId, int drugUnitId, decimal quantity, DateTime date, int clinicId, string clinicUserId)
        {
            // Out stores the quantity negated, so an Out of 5 is logged and applied as -5. It too
            // requires a positive input.
            return Move(type, sourceId, clinicStockId, drugUnitId, -quantity, quantity > 0, date, clinicId, clinicUserId);
        }

        public async Task Remove(StockTransactionTypeEnum type, int sourceId, int clinicId)
        {
            // Subtracting each logged quantity undoes ins and outs alike, because outs are stored
            // negative. A removal can leave a balance below zero, which is what Balanced reports
            // afterwards.
            var moves = await db.Set<StockTransaction>().Where(t => t.ClinicId == clinicId && t.TransactionType == type && t.SourceId == sourceId).ToListAsync();
            foreach (var move in moves)
                (await Balance(move.ClinicStockId, move.DrugUnitId, clinicId)).Quantity -= move.Quantity;
            db.RemoveRange(moves);
            await db.SaveChangesAsync();
        }

        public async Task<bool> Balanced(int clinicId)
        {
            return !await db.Set<StockBalance>().AnyAsync(b => b.ClinicId == clinicId && b.Quantity < 0);
        }

        private async Task<bool> Move(StockTransactionTypeEnum type, int sourceId, int clinicStockId, int drugUnitId, decimal quantity, bool valid, DateTime date, int clinicId, string clinicUserId)
        {
            // The stock and the drug unit, through its drug, must both belong to the clinic.
            if (!valid || !await db.Set<ClinicStock>().AnyAsync(s => s.ClinicStockId == clinicStockId && s.ClinicId == clinicId)
                || !await db.Set<DrugUnit>().AnyAsync(u => u.DrugUnitId == drugUnitId && u.Drug.ClinicId == clinicId))
                return false;
            var balance = await Balance(clinicStockId, drugUnitId, clinicId);
            // Only outgoing moves are checked. With 3 in stock, an Out of 5 gives 3 - 5 < 0 and is
            // refused before anything changes.
            if (quantity < 0 && balance.Quantity + quantity < 0)
                return false;
            balance.Quantity += quantity;
            db.Add(new StockTransaction
            {
                ClinicId = clinicId,
                TransactionType = type,
                SourceId = sourceId,
                ClinicStockId = clinicStockId,
                DrugUnitId = drugUnitId,
                Quantity = quantity,
                Date = date,
                CreatedId = clinicUserId
            });
            // Each move is saved at once, writing the balance change and its log row together.
            await db.SaveChangesAsync();
            return true;
        }

        private async Task<StockBalance> Balance(int clinicStockId, int drugUnitId, int clinicId)
        {
            // The first movement of a stock and drug unit creates its balance at zero. The new row
            // is only added to the context and is saved with the caller's next save.
            var balance = await db.Set<StockBalance>().FirstOrDefaultAsync(b => b.ClinicStockId == clinicStockId && b.DrugUnitId == drugUnitId);
            if (balance == null)
                db.Add(balance = new StockBalance { ClinicId = clinicId, ClinicStockId = clinicStockId, DrugUnitId = drugUnitId });
            return balance;
        }
    }
}
