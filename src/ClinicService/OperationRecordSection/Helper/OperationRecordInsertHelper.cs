/*
 * Checks that a new or edited operation record points only at rows of the same clinic, and
 * replaces a record's receipts while keeping their money transactions in step. SaveReceipts runs
 * in three passes. It first checks each existing receipt against what was already returned of it,
 * removes its money transaction and drops it if the list no longer has it. It then updates matched
 * receipts and creates new ones. After saving, so that new receipts have ids, it adds a money
 * transaction for every receipt on the record.
 */
using ClinicModel.OperationRecordSection;
using ClinicService.ClinicSection.Helper;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.OperationSection;
using HealthyPlusModel.PatientSection;
using HealthyPlusModel.PatientSection.Lookup;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.OperationRecordSection.Helper
{
    public interface IOperationRecordInsertHelper
    {
        Task<bool> Valid(OperationRecordViewModel model, int clinicId);
        Task<bool> SaveReceipts(OperationRecord record, List<OperationRecordReceiptViewModel> receipts, int clinicId, string clinicUserId);
    }

    public class OperationRecordInsertHelper(ClinicDbContext db, IMoneyTransactionHelper moneyHelper) : IOperationRecordInsertHelper
    {
        /// <summary>
        /// The checks short-circuit in order. A null receipt list counts as empty and passes. A
        /// null doctor, nurse or company id skips that lookup, while patient, operation and branch
        /// must always exist in this clinic.
        /// </summary>
        public async Task<bool> Valid(OperationRecordViewModel model, int clinicId)
        {
            return (model.OperationRecordReceipts ?? []).All(r => r.Amount > 0)
                && await db.Set<Patient>().AnyAsync(p => p.PatientId == model.PatientId && p.ClinicId == clinicId)
                && await db.Set<Operation>().AnyAsync(o => o.OperationId == model.OperationId && o.ClinicId == clinicId)
                && await db.Set<ClinicBranch>().AnyAsync(b => b.ClinicBranchId == model.ClinicBranchId && b.ClinicId == clinicId)
                && (model.DoctorId == null || await db.Set<Doctor>().AnyAsync(d => d.DoctorId == model.DoctorId && d.ClinicId == clinicId))
                && (model.NurseId == null || await db.Set<Nurse>().AnyAsync(n => n.NurseId == model.NurseId && n.ClinicId == clinicId))
                && (model.CompanyId == null || await db.Set<Company>().AnyAsync(c => c.CompanyId == model.CompanyId && c.ClinicId == clinicId));
        }

        /// <summary>Makes the given receipts (matched by id; null keeps them) the record's, each with its cash; none may drop below what was returned of it.</summary>
        public async Task<bool> SaveReceipts(OperationRecord record, List<OperationRecordReceiptViewModel> receipts, int clinicId, string clinicUserId)
        {
            // A null list leaves the record's receipts and their money transactions as they are.
            if (receipts == null)
                return true;
            // The ids are taken before any receipt is added, so the matching below only pairs
            // models with receipts that were already on the record.
            var ids = record.OperationRecordReceipts.Select(r => r.OperationRecordReceiptId).ToList();
            // Returned amounts are summed per receipt. For example, returns of 30 and 20 on
            // receipt 7 give 7 → 50.
            var returned = await db.Set<ReturnedOperationRecordReceipt>().Where(x => ids.Contains(x.OperationRecordReceiptId))
                .GroupBy(x => x.OperationRecordReceiptId).ToDictionaryAsync(g => g.Key, g => g.Sum(x => x.Amount));
            // The loop works over a copy because receipts can be removed from the collection
            // inside it.
            foreach (var receipt in record.OperationRecordReceipts.ToList())
            {
                var model = receipts.FirstOrDefault(r => r.OperationRecordReceiptId == receipt.OperationRecordReceiptId);
                // A receipt missing from the list counts as amount 0. So a receipt with returns
                // against it can be neither dropped nor lowered below its returned total: with 50
                // returned, an amount of 40 fails.
                if ((model?.Amount ?? 0) < returned.GetValueOrDefault(receipt.OperationRecordReceiptId))
                    return false;
                // The transaction is removed for kept receipts too. The last loop adds it again
                // with the new amount, method, locker and date.
                await moneyHelper.Remove(MoneyTransactionTypeEnum.OperationRecordReceipt, receipt.OperationRecordReceiptId, clinicId);
                if (model == null)
                    record.OperationRecordReceipts.Remove(receipt);
            }
            foreach (var model in receipts)
            {
                // A model whose id is 0, or not among the record's receipts, gets a new receipt.
                // Two models with id 0 therefore give two new receipts.
                var receipt = record.OperationRecordReceipts.FirstOrDefault(r => ids.Contains(model.OperationRecordReceiptId) && r.OperationRecordReceiptId == model.OperationRecordReceiptId);
                if (receipt == null)
                {
                    receipt = new OperationRecordReceipt { ClinicId = clinicId };
                    record.OperationRecordReceipts.Add(receipt);
                }
                receipt.Amount = model.Amount;
                receipt.PaymentMethod = model.PaymentMethod;
                receipt.ClinicLockerId = model.ClinicLockerId;
                // A model date left at its default takes the record's date.
                receipt.Date = model.Date == default ? record.Date : model.Date;
            }
            // Saving here gives new receipts their generated ids, which the money transactions
            // below refer to.
            await db.SaveChangesAsync();
            foreach (var receipt in record.OperationRecordReceipts)
            {
                // A null result from the money helper makes the whole save report failure.
                if (await moneyHelper.Add(MoneyTransactionTypeEnum.OperationRecordReceipt, receipt.OperationRecordReceiptId, receipt.Amount, receipt.PaymentMethod,
                    record.ClinicBranchId, receipt.ClinicLockerId, receipt.Date, clinicId, clinicUserId) == null)
                    return false;
            }
            return true;
        }
    }
}
