using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.ClinicSection.Helper;

public interface IBranchOperationBalanceHelper
{
    Task<bool> Fix(int c);
}

public class BranchOperationBalanceHelper(ClinicDbContext db) : IBranchOperationBalanceHelper
{
    public async Task<bool> Fix(int c)
    {
        await db.Set<ClinicBranchOperationBalance>().Where(b => b.ClinicId == c).ExecuteDeleteAsync();
        db.AddRange(await db.Set<ClinicMoneyTransaction>().Where(t => t.ClinicId == c && t.ClinicBranchId != t.ClinicLocker.ClinicBranchId)
            .Select(t => new ClinicBranchOperationBalance { ClinicId = c, ClinicBranchId = t.ClinicLocker.ClinicBranchId, OtherBranchId = t.ClinicBranchId, Amount = t.Amount, Date = t.Date }).ToListAsync());
        db.AddRange(await db.Set<ClinicMoneyTransfer>().Where(t => t.ClinicId == c && t.Settlement)
            .Select(t => new ClinicBranchOperationBalance { ClinicId = c, ClinicBranchId = t.FromClinicLocker.ClinicBranchId, OtherBranchId = t.ToClinicLocker.ClinicBranchId, Amount = -t.Amount, Date = t.Date }).ToListAsync());
        await db.SaveChangesAsync();
        return true;
    }
}
