using AutoMapper;
using ClinicModel.ClinicSection;
using ClinicService.ClinicSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.ClinicSection
{
    public interface IClinicMoneyTransferService
    {
        Task<ClinicMoneyTransferViewModel> Insert(ClinicMoneyTransferViewModel m, int c, string u);
        Task<ClinicMoneyTransferViewModel> Edit(ClinicMoneyTransferViewModel m, int c, string u);
        Task<bool?> Delete(int id, int c, string u);
    }

    /// <summary>A transfer keeps two movements: out of the first locker and into the second.</summary>
    public class ClinicMoneyTransferService(ClinicDbContext db, IMapper mapper, IMoneyTransactionHelper money, IBranchOperationBalanceHelper balance)
        : BaseBusinessService<ClinicMoneyTransfer, ClinicMoneyTransferViewModel>(db, mapper), IClinicMoneyTransferService
    {
        public override Task<ClinicMoneyTransferViewModel> Insert(ClinicMoneyTransferViewModel m, int c, string u) => Save(m, c, u, () => base.Insert(m, c, u));

        public override Task<ClinicMoneyTransferViewModel> Edit(ClinicMoneyTransferViewModel m, int c, string u) => Save(m, c, u, () => base.Edit(m, c, u));

        public new async Task<bool?> Delete(int id, int c, string u)
        {
            if (!await base.Delete(id, c, u))
                return null;
            await money.Remove(MoneyTransactionTypeEnum.ClinicMoneyTransfer, id, c);
            return await balance.Fix(c);
        }

        private async Task<ClinicMoneyTransferViewModel> Save(ClinicMoneyTransferViewModel m, int c, string u, Func<Task<ClinicMoneyTransferViewModel>> save)
        {
            var branch = await db.Set<ClinicLocker>().Where(l => l.ClinicId == c).ToDictionaryAsync(l => l.ClinicLockerId, l => l.ClinicBranchId);
            if (!branch.ContainsKey(m.FromClinicLockerId) || !branch.ContainsKey(m.ToClinicLockerId))
                return null;
            await using var transaction = await db.Database.BeginTransactionAsync();
            var t = await save();
            if (t == null)
                return null;
            await money.Remove(MoneyTransactionTypeEnum.ClinicMoneyTransfer, t.ClinicMoneyTransferId, c);
            foreach (var (locker, amount) in new[] { (t.FromClinicLockerId, -t.Amount), (t.ToClinicLockerId, t.Amount) })
                await money.Add(MoneyTransactionTypeEnum.ClinicMoneyTransfer, t.ClinicMoneyTransferId, amount, PaymentMethodEnum.Cash, branch[locker], locker, t.Date, c, u, t.Note);
            await balance.Fix(c);
            await transaction.CommitAsync();
            return t;
        }
    }
}
