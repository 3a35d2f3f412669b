using AutoMapper;
using ClinicModel.ClinicSection;
using ClinicService.ClinicSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.ClinicSection;

public interface IBranchMoneyTransactionService
{
    Task<object> GetStatics(int c, int id);
    Task<SearchResponseViewModel> Search(ClinicBranchBalanceOperationViewModel m, int c, string u);
    Task<object> GetFilterLookups(int id, int otherId, int c);
    Task<ClinicMoneyTransferViewModel> SettleTransaction(ClinicMoneyTransferViewModel m, int c, string u);
    Task<bool> FixBranchOperationBalances(int c);
}

public class BranchMoneyTransactionService(ClinicDbContext db, IMapper mapper, IClinicMoneyTransferService transfers, IBranchOperationBalanceHelper balance)
    : BaseBusinessService<ClinicBranchOperationBalance, ClinicBranchBalanceOperationViewModel>(db, mapper), IBranchMoneyTransactionService
{
    public async Task<object> GetStatics(int c, int id) => await Query(c).Where(r => r.ClinicBranchId == id || r.OtherBranchId == id)
        .GroupBy(r => r.ClinicBranchId == id ? r.OtherBranchId : r.ClinicBranchId)
        .Select(g => new { ClinicBranchId = g.Key, OwedToCurrent = g.Where(r => r.OtherBranchId == id).Sum(r => r.Amount), OwedByCurrent = g.Where(r => r.ClinicBranchId == id).Sum(r => r.Amount) })
        .ToListAsync();

    public Task<SearchResponseViewModel> Search(ClinicBranchBalanceOperationViewModel m, int c, string u) =>
        Page(Query(c).Where(r => new[] { r.ClinicBranchId, r.OtherBranchId, 0 }.Contains(m.ClinicBranchId) && new[] { r.ClinicBranchId, r.OtherBranchId, 0 }.Contains(m.OtherBranchId))
            .OrderByDescending(r => r.Date), m);

    public async Task<object> GetFilterLookups(int id, int otherId, int c) =>
        await db.Set<ClinicLocker>().Where(l => l.ClinicId == c && (l.ClinicBranchId == id || l.ClinicBranchId == otherId)).ToListAsync();

    public Task<ClinicMoneyTransferViewModel> SettleTransaction(ClinicMoneyTransferViewModel m, int c, string u) => transfers.Insert(m with { Settlement = true }, c, u);

    public Task<bool> FixBranchOperationBalances(int c) => balance.Fix(c);
}
