/*
 * Reports and settles money owed between the branches of a clinic, reading the
 * ClinicBranchOperationBalance rows that the balance helper rebuilds. Statistics and search read
 * those rows. The filter lookups list the lockers of two branches. Settlement goes through the
 * money-transfer service with the Settlement flag set, and the rebuild call is handed straight to
 * the balance helper.
 */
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
    Task<object> GetStatics(int clinicId, int id);
    Task<SearchResponseViewModel> Search(ClinicBranchBalanceOperationViewModel model, int clinicId, string clinicUserId);
    Task<object> GetFilterLookups(int id, int otherId, int clinicId);
    Task<ClinicMoneyTransferViewModel> SettleTransaction(ClinicMoneyTransferViewModel model, int clinicId, string clinicUserId);
    Task<bool> FixBranchOperationBalances(int clinicId);
}

public class BranchMoneyTransactionService(ClinicDbContext db, IMapper mapper, IClinicMoneyTransferService transfers, IBranchOperationBalanceHelper balance)
    : BaseBusinessService<ClinicBranchOperationBalance, ClinicBranchBalanceOperationViewModel>(db, mapper), IBranchMoneyTransactionService
{
    /// <summary>
    /// Rows are grouped by the branch on the other side from id. With id 1, a row (branch 1, other
    /// 2, amount 50) goes to group 2 as OwedByCurrent 50. A row (branch 2, other 1, amount 30) goes
    /// to group 2 as OwedToCurrent 30.
    /// </summary>
    public async Task<object> GetStatics(int clinicId, int id) => await Query(clinicId).Where(r => r.ClinicBranchId == id || r.OtherBranchId == id)
        .GroupBy(r => r.ClinicBranchId == id ? r.OtherBranchId : r.ClinicBranchId)
        .Select(g => new { ClinicBranchId = g.Key, OwedToCurrent = g.Where(r => r.OtherBranchId == id).Sum(r => r.Amount), OwedByCurrent = g.Where(r => r.ClinicBranchId == id).Sum(r => r.Amount) })
        .ToListAsync();

    /// <summary>
    /// A filter value of 0 matches every row, because 0 is in each array. Any other value must
    /// equal either side of the row, so a branch pair matches in both directions.
    /// </summary>
    public Task<SearchResponseViewModel> Search(ClinicBranchBalanceOperationViewModel model, int clinicId, string clinicUserId) =>
        Page(Query(clinicId).Where(r => new[] { r.ClinicBranchId, r.OtherBranchId, 0 }.Contains(model.ClinicBranchId)
                && new[] { r.ClinicBranchId, r.OtherBranchId, 0 }.Contains(model.OtherBranchId))
            .OrderByDescending(r => r.Date), model);

    public async Task<object> GetFilterLookups(int id, int otherId, int clinicId) =>
        await db.Set<ClinicLocker>().Where(l => l.ClinicId == clinicId && (l.ClinicBranchId == id || l.ClinicBranchId == otherId)).ToListAsync();

    /// <summary>
    /// The with expression copies the record, so the caller's model keeps its own Settlement value.
    /// The balance helper turns settled transfers into negative balance rows.
    /// </summary>
    public Task<ClinicMoneyTransferViewModel> SettleTransaction(ClinicMoneyTransferViewModel model, int clinicId, string clinicUserId) =>
        transfers.Insert(model with { Settlement = true }, clinicId, clinicUserId);

    public Task<bool> FixBranchOperationBalances(int clinicId) => balance.Fix(clinicId);
}
