/*
 * Writes and deletes ClinicMoneyTransaction rows for other services, identifying each by its
 * transaction type and source id. Add resolves a locker within the given clinic and branch and
 * saves one row immediately. Remove deletes all rows for a type and source in one database
 * statement, without loading them.
 */
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.ClinicSection.Helper
{
    public interface IMoneyTransactionHelper
    {
        Task<ClinicMoneyTransaction> Add(MoneyTransactionTypeEnum type, int sourceId, decimal amount, PaymentMethodEnum paymentMethod,
            int clinicBranchId, int? clinicLockerId, DateTime date, int clinicId, string clinicUserId, string note = null);
        Task Remove(MoneyTransactionTypeEnum type, int sourceId, int clinicId);
    }

    /// <summary>
    /// Every section records its cash movements here: a positive amount goes into the locker, a
    /// negative one out of it. With no locker given, the branch's first locker is used.
    /// </summary>
    public class MoneyTransactionHelper(ClinicDbContext db) : IMoneyTransactionHelper
    {
        public async Task<ClinicMoneyTransaction> Add(MoneyTransactionTypeEnum type, int sourceId, decimal amount, PaymentMethodEnum paymentMethod,
            int clinicBranchId, int? clinicLockerId, DateTime date, int clinicId, string clinicUserId, string note = null)
        {
            // A given locker id must also belong to this clinic and branch, otherwise nothing is
            // found. Ordering by id makes the fallback choice repeatable.
            var locker = await db.Set<ClinicLocker>()
                .Where(l => l.ClinicId == clinicId && l.ClinicBranchId == clinicBranchId && (clinicLockerId == null || l.ClinicLockerId == clinicLockerId))
                .OrderBy(l => l.ClinicLockerId).FirstOrDefaultAsync();
            // A null result means nothing was written.
            if (locker == null)
                return null;
            var transaction = new ClinicMoneyTransaction
            {
                ClinicId = clinicId,
                ClinicBranchId = clinicBranchId,
                ClinicLockerId = locker.ClinicLockerId,
                TransactionType = type,
                SourceId = sourceId,
                Amount = amount,
                PaymentMethod = paymentMethod,
                Date = date,
                Note = note,
                CreatedId = clinicUserId,
                CreatedDate = DateTime.Now
            };
            db.Add(transaction);
            // Saves at once, which also commits any other changes pending on the same context.
            await db.SaveChangesAsync();
            return transaction;
        }

        public async Task Remove(MoneyTransactionTypeEnum type, int sourceId, int clinicId)
        {
            // Deletes directly in the database. Any number of matches, including none, completes
            // without error.
            await db.Set<ClinicMoneyTransaction>().Where(t => t.ClinicId == clinicId && t.TransactionType == type && t.SourceId == sourceId).ExecuteDeleteAsync();
        }
    }
}
