/*
 * Rebuilds a clinic's inter-branch balance rows from scratch on each call. It deletes the existing
 * rows, derives one row per money transaction booked on a branch other than its locker's branch,
 * adds one negated row per settled transfer, and saves.
 */
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.ClinicSection.Helper;

public interface IBranchOperationBalanceHelper
{
    Task<bool> Fix(int clinicId);
}

public class BranchOperationBalanceHelper(ClinicDbContext db) : IBranchOperationBalanceHelper
{
    public async Task<bool> Fix(int clinicId)
    {
        // This delete runs directly in the database at this point, not as part of the later
        // SaveChangesAsync.
        await db.Set<ClinicBranchOperationBalance>().Where(b => b.ClinicId == clinicId).ExecuteDeleteAsync();
        // The locker's branch becomes ClinicBranchId and the booked branch becomes OtherBranchId.
        // An amount of 80 booked for branch 2 into a branch-1 locker gives branch 1, other 2,
        // amount 80.
        db.AddRange(await db.Set<ClinicMoneyTransaction>().Where(t => t.ClinicId == clinicId && t.ClinicBranchId != t.ClinicLocker.ClinicBranchId)
            .Select(t => new ClinicBranchOperationBalance
            {
                ClinicId = clinicId, ClinicBranchId = t.ClinicLocker.ClinicBranchId, OtherBranchId = t.ClinicBranchId, Amount = t.Amount, Date = t.Date
            }).ToListAsync());
        // Settled transfers go in from the from-locker's branch toward the to-locker's branch,
        // with the amount negated.
        db.AddRange(await db.Set<ClinicMoneyTransfer>().Where(t => t.ClinicId == clinicId && t.Settlement)
            .Select(t => new ClinicBranchOperationBalance
            {
                ClinicId = clinicId, ClinicBranchId = t.FromClinicLocker.ClinicBranchId, OtherBranchId = t.ToClinicLocker.ClinicBranchId,
                Amount = -t.Amount, Date = t.Date
            }).ToListAsync());
        await db.SaveChangesAsync();
        // Returns true on every completed run; a failed save surfaces as an exception instead.
        return true;
    }
}
