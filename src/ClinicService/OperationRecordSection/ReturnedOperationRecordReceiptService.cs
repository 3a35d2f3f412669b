/*
 * Records money returned against an operation record receipt. The edit helper decides how much can
 * be returned and saves each return. Insert and edit both go through one save step, which wraps
 * the helper call in a transaction and commits only when the helper succeeds. Deleting a return
 * also removes its cash movement and then asks the edit helper to recompute the payments of the
 * receipt's operation record.
 */
using AutoMapper;
using ClinicModel.OperationRecordSection;
using ClinicService.ClinicSection.Helper;
using ClinicService.OperationRecordSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.OperationRecordSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.OperationRecordSection
{
    public interface IReturnedOperationRecordReceiptService : IBaseBusinessService<ReturnedOperationRecordReceipt, ReturnedOperationRecordReceiptViewModel>
    {
        Task<decimal> GetMaxReturnableAmountByReceipt(int operationRecordReceiptId, int clinicId);
    }

    public class ReturnedOperationRecordReceiptService(ClinicDbContext db, IMapper mapper, IOperationRecordEditHelper editHelper, IMoneyTransactionHelper moneyHelper)
        : BaseBusinessService<ReturnedOperationRecordReceipt, ReturnedOperationRecordReceiptViewModel>(db, mapper), IReturnedOperationRecordReceiptService
    {
        public async Task<decimal> GetMaxReturnableAmountByReceipt(int operationRecordReceiptId, int clinicId)
        {
            // The helper answers null when the receipt is not found, and that case throws instead
            // of returning zero.
            return await editHelper.Returnable(operationRecordReceiptId, clinicId) ?? throw new KeyNotFoundException("Operation record receipt not found.");
        }

        public override Task<ReturnedOperationRecordReceiptViewModel> Insert(ReturnedOperationRecordReceiptViewModel model, int clinicId, string clinicUserId)
        {
            // The id is cleared so an id sent by the caller cannot be reused. The clinic id is
            // taken from the parameter, not from the model.
            model.ReturnedOperationRecordReceiptId = 0;
            var returned = mapper.Map<ReturnedOperationRecordReceipt>(model);
            returned.ClinicId = clinicId;
            return Save(returned, clinicId, clinicUserId);
        }

        public override async Task<ReturnedOperationRecordReceiptViewModel> Edit(ReturnedOperationRecordReceiptViewModel model, int clinicId, string clinicUserId)
        {
            var returned = await Find(model.ReturnedOperationRecordReceiptId, clinicId);
            if (returned == null)
                return null;
            // Copies the stored receipt id onto the model, so an edit cannot move the return to
            // another receipt.
            model.OperationRecordReceiptId = returned.OperationRecordReceiptId;
            return await Save(mapper.Map(model, returned), clinicId, clinicUserId);
        }

        private async Task<ReturnedOperationRecordReceiptViewModel> Save(ReturnedOperationRecordReceipt returned, int clinicId, string clinicUserId)
        {
            await using var transaction = await db.Database.BeginTransactionAsync();
            // A false answer returns null before the commit. Disposing the uncommitted transaction
            // then rolls back whatever the helper wrote.
            if (!await editHelper.SaveReturn(returned, clinicId, clinicUserId))
                return null;
            await transaction.CommitAsync();
            return mapper.Map<ReturnedOperationRecordReceiptViewModel>(returned);
        }

        public override async Task<bool> Delete(int id, int clinicId, string clinicUserId)
        {
            // The receipt is loaded before deletion because its operation record id is still
            // needed after the return row is gone.
            var returned = await Query(clinicId).Include(x => x.OperationRecordReceipt).FirstOrDefaultAsync(x => x.ReturnedOperationRecordReceiptId == id);
            if (returned == null || !await base.Delete(id, clinicId, clinicUserId))
                return false;
            // Removes the cash movement that was recorded under this return's id.
            await moneyHelper.Remove(MoneyTransactionTypeEnum.ReturnedOperationRecordReceipt, id, clinicId);
            // The result is true only when recomputing the operation record's payments answers
            // non-null.
            return await editHelper.Payments(returned.OperationRecordReceipt.OperationRecordId, clinicId, true) != null;
        }
    }
}
