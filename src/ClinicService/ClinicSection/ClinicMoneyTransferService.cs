/*
 * Moves money between two lockers of a clinic and keeps the derived ledgers in step. Insert and
 * Edit share Save. Save checks that both lockers belong to the clinic, runs the base save, then
 * replaces the transfer's money transactions with a new pair, clearing the old ones and rebuilding
 * branch balances. Delete clears the same records after a successful base delete.
 */
using AutoMapper;
using ClinicModel.ClinicSection;
using ClinicService.ClinicSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.ClinicSection;

public interface IClinicMoneyTransferService
{
    Task<ClinicMoneyTransferViewModel> Insert(ClinicMoneyTransferViewModel model, int clinicId, string clinicUserId);
    Task<ClinicMoneyTransferViewModel> Edit(ClinicMoneyTransferViewModel model, int clinicId, string clinicUserId);
    Task<bool?> Delete(int id, int clinicId, string clinicUserId);
}

public class ClinicMoneyTransferService(ClinicDbContext db, IMapper mapper, IMoneyTransactionHelper money, IBranchOperationBalanceHelper balance)
    : BaseBusinessService<ClinicMoneyTransfer, ClinicMoneyTransferViewModel>(db, mapper), IClinicMoneyTransferService
{
    public override Task<ClinicMoneyTransferViewModel> Insert(ClinicMoneyTransferViewModel model, int clinicId, string clinicUserId) =>
        Save(model, clinicId, clinicUserId, () => base.Insert(model, clinicId, clinicUserId));

    public override Task<ClinicMoneyTransferViewModel> Edit(ClinicMoneyTransferViewModel model, int clinicId, string clinicUserId) =>
        Save(model, clinicId, clinicUserId, () => base.Edit(model, clinicId, clinicUserId));

    /// <summary>
    /// Hides the base Delete with a bool? result: null when the base delete fails, otherwise the
    /// result of Clear.
    /// </summary>
    public new async Task<bool?> Delete(int id, int clinicId, string clinicUserId) =>
        await base.Delete(id, clinicId, clinicUserId) ? await Clear(id, clinicId) : null;

    /// <summary>
    /// Removes every transaction recorded under this transfer id, then rebuilds all of the clinic's
    /// branch balance rows.
    /// </summary>
    private async Task<bool> Clear(int id, int clinicId)
    {
        await money.Remove(MoneyTransactionTypeEnum.ClinicMoneyTransfer, id, clinicId);
        return await balance.Fix(clinicId);
    }

    private async Task<ClinicMoneyTransferViewModel> Save(ClinicMoneyTransferViewModel model, int clinicId, string clinicUserId,
        Func<Task<ClinicMoneyTransferViewModel>> save)
    {
        // Maps each of the clinic's locker ids to its branch. The map is used both to validate the
        // two lockers and to set the branch on each transaction.
        var branch = await db.Set<ClinicLocker>().Where(l => l.ClinicId == clinicId).ToDictionaryAsync(l => l.ClinicLockerId, l => l.ClinicBranchId);
        if (!branch.ContainsKey(model.FromClinicLockerId) || !branch.ContainsKey(model.ToClinicLockerId))
            return null;
        var transfer = await save();
        if (transfer == null)
            return null;
        // Clearing first means an edit does not leave the previous pair behind. On insert there is
        // nothing to remove yet.
        await Clear(transfer.ClinicMoneyTransferId, clinicId);
        // Writes two cash rows, each on its locker's branch: the amount leaves the from-locker as
        // a negative and enters the to-locker as a positive. A transfer of 300 gives -300 and
        // +300.
        foreach (var (locker, amount) in new[] { (transfer.FromClinicLockerId, -transfer.Amount), (transfer.ToClinicLockerId, transfer.Amount) })
            await money.Add(MoneyTransactionTypeEnum.ClinicMoneyTransfer, transfer.ClinicMoneyTransferId, amount, PaymentMethodEnum.Cash, branch[locker], locker,
                transfer.Date, clinicId, clinicUserId);
        return transfer;
    }
}
