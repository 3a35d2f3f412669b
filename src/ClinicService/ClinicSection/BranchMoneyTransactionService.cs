using AutoMapper;
using ClinicModel.ClinicSection;
using ClinicService.ClinicSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.ClinicSection
{
    public interface IBranchMoneyTransactionService
    {
        Task<object> GetStatics(int c, int currentBranchId);
        Task<SearchResponseViewModel> Search(ClinicBranchBalanceOperationViewModel m, int c, string u);
        Task<object> GetFilterLookups(int currentBranchId, int otherBranchId, int c);
        Task<ClinicMoneyTransferViewModel> SettleTransaction(ClinicMoneyTransferViewModel m, int c, string u);
        Task<bool> FixBranchOperationBalances(int c);
    }

    public class BranchMoneyTransactionService(ClinicDbContext db, IMapper mapper, IClinicMoneyTransferService transfers, IBranchOperationBalanceHelper balance)
        : BaseBusinessService<ClinicBranchOperationBalance, ClinicBranchBalanceOperationViewModel>(db, mapper), IBranchMoneyTransactionService
    {
        public async Task<object> GetStatics(int c, int currentBranchId)
        {
            var rows = Query(c);
            return await db.Set<ClinicBranch>().Where(b => b.ClinicId == c && b.ClinicBranchId != currentBranchId).Select(b => new
            {
                b.ClinicBranchId,
                b.Name,
                OwedToCurrent = rows.Where(r => r.ClinicBranchId == b.ClinicBranchId && r.OtherBranchId == currentBranchId).Sum(r => r.Amount),
                OwedByCurrent = rows.Where(r => r.ClinicBranchId == currentBranchId && r.OtherBranchId == b.ClinicBranchId).Sum(r => r.Amount)
            }).ToListAsync();
        }

        public Task<SearchResponseViewModel> Search(ClinicBranchBalanceOperationViewModel m, int c, string u) =>
            Page(Query(c).Where(r => (m.ClinicBranchId == 0 || r.ClinicBranchId == m.ClinicBranchId || r.OtherBranchId == m.ClinicBranchId)
                && (m.OtherBranchId == 0 || r.ClinicBranchId == m.OtherBranchId || r.OtherBranchId == m.OtherBranchId)).OrderByDescending(r => r.Date), m);

        public async Task<object> GetFilterLookups(int currentBranchId, int otherBranchId, int c) =>
            await db.Set<ClinicLocker>().Where(l => l.ClinicId == c && (l.ClinicBranchId == currentBranchId || l.ClinicBranchId == otherBranchId)).ToListAsync();

        public Task<ClinicMoneyTransferViewModel> SettleTransaction(ClinicMoneyTransferViewModel m, int c, string u)
        {
            m.Settlement = true;
            return transfers.Insert(m, c, u);
        }

        public Task<bool> FixBranchOperationBalances(int c) => balance.Fix(c);
    }
}
