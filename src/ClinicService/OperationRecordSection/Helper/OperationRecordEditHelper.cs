/*
 * Keeps an operation record's receipts, returns and paid amount in step. Payments reads a record's
 * receipts with the sum returned on each, and when asked it reallocates the net receipts over the
 * cost and stores the total as Paid. Returnable gives how much of a receipt can still be returned.
 * SaveReturn checks a return against that, saves it, replaces its money movement through
 * IMoneyTransactionHelper and then calls Payments to reallocate.
 */
using AutoMapper;
using ClinicModel.OperationRecordSection;
using ClinicService.ClinicSection.Helper;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.OperationRecordSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.OperationRecordSection.Helper
{
    public interface IOperationRecordEditHelper
    {
        Task<OperationRecordPaymentsViewModel> Payments(int operationRecordId, int clinicId, bool allocate);
        Task<decimal?> Returnable(int operationRecordReceiptId, int clinicId, int exceptReturnedId = 0);
        Task<bool> SaveReturn(ReturnedOperationRecordReceipt returned, int clinicId, string clinicUserId);
    }

    public class OperationRecordEditHelper(ClinicDbContext db, IMapper mapper, IMoneyTransactionHelper moneyHelper) : IOperationRecordEditHelper
    {
        /// <summary>The receipts and returns of a record; allocate first spreads them again, oldest first, over Price - Discount into Paid.</summary>
        public async Task<OperationRecordPaymentsViewModel> Payments(int operationRecordId, int clinicId, bool allocate)
        {
            var record = await db.Set<OperationRecord>().Include(r => r.OperationRecordReceipts)
                .FirstOrDefaultAsync(r => r.OperationRecordId == operationRecordId && r.ClinicId == clinicId);
            if (record == null)
                return null;
            // Returns are summed per receipt, so a receipt with several returns shows their total.
            // Receipts with no returns are absent from the dictionary and read as 0.
            var returned = await db.Set<ReturnedOperationRecordReceipt>().Where(x => x.OperationRecordReceipt.OperationRecordId == operationRecordId)
                .GroupBy(x => x.OperationRecordReceiptId).ToDictionaryAsync(g => g.Key, g => g.Sum(x => x.Amount));
            // Date then id gives a fixed oldest-first order, which decides which receipts are used
            // up first.
            var receipts = record.OperationRecordReceipts.OrderBy(r => r.Date).ThenBy(r => r.OperationRecordReceiptId).ToList();
            var left = record.Price - record.Discount;
            if (allocate)
            {
                foreach (var receipt in receipts)
                {
                    // Each receipt gives its amount less its returns, capped by what is still owed
                    // and never below 0. For cost 100 - 10 = 90, with receipts of 50 (20 returned)
                    // and 60, the first gets 30 and leaves 60, the second gets 60 and leaves 0, a
                    // later receipt gets 0, and Paid becomes 90.
                    receipt.Allocated = Math.Max(Math.Min(receipt.Amount - returned.GetValueOrDefault(receipt.OperationRecordReceiptId), left), 0);
                    left -= receipt.Allocated;
                }
                record.Paid = receipts.Sum(r => r.Allocated);
                // Allocated values and Paid are saved only when allocate is true. Otherwise the
                // stored values are returned as they are.
                await db.SaveChangesAsync();
            }
            var models = mapper.Map<List<OperationRecordReceiptViewModel>>(receipts);
            models.ForEach(r => r.Returned = returned.GetValueOrDefault(r.OperationRecordReceiptId));
            return new OperationRecordPaymentsViewModel { OperationRecordId = operationRecordId, Cost = record.Price - record.Discount, Paid = record.Paid, Receipts = models };
        }

        public async Task<decimal?> Returnable(int operationRecordReceiptId, int clinicId, int exceptReturnedId = 0)
        {
            // The cast to decimal? makes a receipt missing for this clinic give null, and null
            // minus the sum stays null.
            var amount = await db.Set<OperationRecordReceipt>().Where(r => r.OperationRecordReceiptId == operationRecordReceiptId && r.ClinicId == clinicId)
                .Select(r => (decimal?)r.Amount).FirstOrDefaultAsync();
            // exceptReturnedId leaves out the return being edited, so its old amount doesn't count
            // against its new one. A receipt of 100 with returns of 30 and 20 leaves 50, but
            // editing the 20 leaves 70.
            return amount - await db.Set<ReturnedOperationRecordReceipt>()
                .Where(x => x.OperationRecordReceiptId == operationRecordReceiptId && x.ReturnedOperationRecordReceiptId != exceptReturnedId).SumAsync(x => x.Amount);
        }

        /// <summary>Saves a new or changed return with its cash when it fits what is still returnable, then spreads the receipts again.</summary>
        public async Task<bool> SaveReturn(ReturnedOperationRecordReceipt returned, int clinicId, string clinicUserId)
        {
            var receipt = await db.Set<OperationRecordReceipt>().Include(r => r.OperationRecord)
                .FirstOrDefaultAsync(r => r.OperationRecordReceiptId == returned.OperationRecordReceiptId && r.ClinicId == clinicId);
            // A return must be positive and no larger than what is still returnable, and a receipt
            // missing for this clinic fails.
            if (receipt == null || returned.Amount <= 0 || returned.Amount > await Returnable(receipt.OperationRecordReceiptId, clinicId, returned.ReturnedOperationRecordReceiptId))
                return false;
            // A return with no date gets the local current time.
            if (returned.Date == default)
                returned.Date = DateTime.Now;
            if (returned.ReturnedOperationRecordReceiptId == 0)
                db.Add(returned);
            // Saving before the money calls gives a new return its stored key, which the money
            // movement is filed under.
            await db.SaveChangesAsync();
            // The earlier movement for this return is removed so an edit replaces it. The new
            // movement is negative, so returning 40 writes -40, on the receipt's payment method,
            // branch and locker.
            await moneyHelper.Remove(MoneyTransactionTypeEnum.ReturnedOperationRecordReceipt, returned.ReturnedOperationRecordReceiptId, clinicId);
            return await moneyHelper.Add(MoneyTransactionTypeEnum.ReturnedOperationRecordReceipt, returned.ReturnedOperationRecordReceiptId, -returned.Amount, receipt.PaymentMethod,
                    receipt.OperationRecord.ClinicBranchId, receipt.ClinicLockerId, returned.Date, clinicId, clinicUserId) != null
                && await Payments(receipt.OperationRecordId, clinicId, true) != null;
        }
    }
}
