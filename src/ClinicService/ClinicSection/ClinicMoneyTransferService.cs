using AutoMapper;
using ClinicService.ClinicSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using Microsoft.EntityFrameworkCore;
using Transfer = ClinicModel.ClinicSection.ClinicMoneyTransferViewModel;

namespace ClinicService.ClinicSection;

public interface IClinicMoneyTransferService
{
    Task<Transfer> Insert(Transfer m, int c, string u);
    Task<Transfer> Edit(Transfer m, int c, string u);
    Task<bool?> Delete(int id, int c, string u);
}

public class ClinicMoneyTransferService(ClinicDbContext db, IMapper mapper, IMoneyTransactionHelper money, IBranchOperationBalanceHelper balance)
    : BaseBusinessService<ClinicMoneyTransfer, Transfer>(db, mapper), IClinicMoneyTransferService
{
    public override Task<Transfer> Insert(Transfer m, int c, string u) => Save(m, c, u, () => base.Insert(m, c, u));

    public override Task<Transfer> Edit(Transfer m, int c, string u) => Save(m, c, u, () => base.Edit(m, c, u));

    public new async Task<bool?> Delete(int id, int c, string u) => await base.Delete(id, c, u) ? await Clear(id, c) : null;

    private async Task<bool> Clear(int id, int c)
    {
        await money.Remove(MoneyTransactionTypeEnum.ClinicMoneyTransfer, id, c);
        return await balance.Fix(c);
    }

    private async Task<Transfer> Save(Transfer m, int c, string u, Func<Task<Transfer>> save)
    {
        var branch = await db.Set<ClinicLocker>().Where(l => l.ClinicId == c).ToDictionaryAsync(l => l.ClinicLockerId, l => l.ClinicBranchId);
        if (!branch.ContainsKey(m.FromClinicLockerId) || !branch.ContainsKey(m.ToClinicLockerId))
            return null;
        var t = await save();
        if (t == null)
            return null;
        await Clear(t.ClinicMoneyTransferId, c);
        foreach (var (locker, amount) in new[] { (t.FromClinicLockerId, -t.Amount), (t.ToClinicLockerId, t.Amount) })
            await money.Add(MoneyTransactionTypeEnum.ClinicMoneyTransfer, t.ClinicMoneyTransferId, amount, PaymentMethodEnum.Cash, branch[locker], locker, t.Date, c, u);
        return t;
    }
}
