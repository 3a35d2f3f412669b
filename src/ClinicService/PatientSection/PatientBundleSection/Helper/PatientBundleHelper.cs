/*
 * Splits a patient bundle's net price and paid total over the bundle's items, and also offers an
 * abstract base for services whose changes must pass a check. The split first recomputes and saves
 * the bundle's paid amount from payments minus returns. It then gives each item a share of the net
 * price in proportion to its list value and fills the items with the paid money in item order. The
 * base service runs each insert, edit or delete in a transaction and commits only when the
 * subclass check passes. It also gives subclasses helpers for replacing cash movements and for
 * recounting a money package's balance.
 */
using AutoMapper;
using ClinicModel.PatientSection.PatientBundleSection;
using ClinicService.ClinicSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models.PatientSection.PatientBundleSection;
using HealthyPlusModel;
using HealthyPlusModel.BundleSection;
using HealthyPlusModel.PatientSection.PatientBundleSection;
using HealthyPlusModel.PatientSection.PatientPackageSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.PatientSection.PatientBundleSection.Helper;

public interface IPatientBundleHelper
{
    Task<PatientBundleViewModel> Spread(int patientBundleId, int clinicId);
}

public class PatientBundleHelper(ClinicDbContext db, IMapper mapper) : IPatientBundleHelper
{
    public async Task<PatientBundleViewModel> Spread(int patientBundleId, int clinicId)
    {
        var pb = await db.Set<PatientBundle>().FirstOrDefaultAsync(p => p.PatientBundleId == patientBundleId && p.ClinicId == clinicId);
        if (pb == null)
            return null;
        var items = await db.Set<BundleItem>().Where(i => i.BundleId == pb.BundleId).OrderBy(i => i.BundleItemId).ToListAsync();
        // Consumptions and item transfers both reduce an item's remaining count. The cast makes
        // the two projections the same anonymous type so they can be concatenated. Entries with a
        // null item id never match an item.
        var used = await db.Set<PatientBundleConsuming>().Where(c => c.PatientBundleId == pb.PatientBundleId).Select(c => new { c.BundleItemId, c.Count })
            .Concat(db.Set<PatientBundleItemTransfer>().Where(t => t.PatientBundleId == pb.PatientBundleId).Select(t => new { BundleItemId = (int?)t.BundleItemId, t.Count })).ToListAsync();
        // The stored paid value is overwritten with payments minus returns and saved before the
        // split uses it.
        pb.Paid = await db.Set<PatientBundlePayment>().Where(p => p.PatientBundleId == pb.PatientBundleId).SumAsync(p => p.Amount)
            - await db.Set<ReturnedPatientBundle>().Where(r => r.PatientBundleId == pb.PatientBundleId).SumAsync(r => r.Amount);
        await db.SaveChangesAsync();
        var (list, left, model) = (items.Sum(i => i.Price * i.Count), pb.Paid, mapper.Map<PatientBundleViewModel>(pb));
        model.Items = items.Select(i =>
        {
            // Each item's value is its share of the net price. With a net of 300 and items worth
            // 200 and 100 at list price, the values are 200 and 100. A bundle whose items add up
            // to zero gives every item a value of 0.
            var value = list == 0 ? 0 : (pb.Price - pb.Discount) * i.Price * i.Count / list;
            // Money is filled in item id order. With 250 paid, the first item gets 200 and the
            // second gets 50. The lower bound of 0 keeps a negative paid total from giving
            // negative shares.
            var paid = Math.Max(Math.Min(value, left), 0);
            left -= paid;
            return new PatientBundleItemViewModel { BundleItemId = i.BundleItemId, Count = i.Count, Value = value, Paid = paid,
                Remaining = i.Count - used.Where(u => u.BundleItemId == i.BundleItemId).Sum(u => u.Count) };
        }).ToList();
        return model;
    }
}

/// <summary>CRUD in a transaction kept only when Apply, run after the change, answers true.</summary>
public abstract class CheckedService<TEntity, TViewModel>(ClinicDbContext db, IMapper mapper, IMoneyTransactionHelper money = null)
    : BaseBusinessService<TEntity, TViewModel>(db, mapper) where TEntity : class
{
    /// <summary>
    /// Runs after the change, with deleted set to true on delete. Answering false leaves the
    /// transaction uncommitted, which undoes the change.
    /// </summary>
    protected abstract Task<bool> Apply(TEntity entity, bool deleted, int clinicId, string clinicUserId);

    public override Task<TViewModel> Insert(TViewModel model, int clinicId, string clinicUserId) => Save(base.Insert, model, clinicId, clinicUserId);

    public override Task<TViewModel> Edit(TViewModel model, int clinicId, string clinicUserId) => Save(base.Edit, model, clinicId, clinicUserId);

    private async Task<TViewModel> Save(Func<TViewModel, int, string, Task<TViewModel>> save, TViewModel model, int clinicId, string clinicUserId)
    {
        await using var transaction = await db.Database.BeginTransactionAsync();
        var saved = await save(model, clinicId, clinicUserId);
        // Reads the key from the saved view model through the property named by KeyName and casts
        // it to int. It then loads the entity so the check sees it as stored.
        var entity = saved == null ? null : await Find((int)typeof(TViewModel).GetProperty(KeyName).GetValue(saved), clinicId);
        // Returns default without a commit when the base save failed, the entity is gone, or the
        // check fails. Disposing the transaction then rolls the change back.
        if (entity == null || !await Apply(entity, false, clinicId, clinicUserId))
            return default;
        await transaction.CommitAsync();
        // The answer is mapped from the entity after the check, so any change the check made to
        // the entity shows up in it.
        return mapper.Map<TViewModel>(entity);
    }

    public override async Task<bool> Delete(int id, int clinicId, string clinicUserId)
    {
        await using var transaction = await db.Database.BeginTransactionAsync();
        // The entity is loaded before the base delete so the check still gets it once the row is
        // removed.
        var entity = await Find(id, clinicId);
        if (entity == null || !await base.Delete(id, clinicId, clinicUserId) || !await Apply(entity, true, clinicId, clinicUserId))
            return false;
        await transaction.CommitAsync();
        return true;
    }

    protected async Task<bool> Cash(MoneyTransactionTypeEnum type, int id, decimal amount, PaymentMethodEnum method, int branchId, DateTime date, bool none, int clinicId, string clinicUserId)
    {
        // Always removes the existing movement for this type and id. When none is true, no new
        // movement is added and the result is true.
        await money.Remove(type, id, clinicId);
        return none || await money.Add(type, id, amount, method, branchId, null, date, clinicId, clinicUserId) != null;
    }

    protected async Task<bool> Recount(int? id, int clinicId)
    {
        // Pending changes are saved first so the sums below include them.
        await db.SaveChangesAsync();
        var package = await db.Set<PatientMoneyPackage>().FirstOrDefaultAsync(p => p.PatientMoneyPackageId == id && p.ClinicId == clinicId);
        // The balance is the package amount minus its returns, minus the bundle payments drawn
        // from it, minus the consumptions charged to it. For example, 1000 - 200 - 500 - 250 = 50.
        // A missing package counts as an amount of 0.
        var balance = (package?.Amount ?? 0) - await db.Set<ReturnedPatientMoneyPackage>().Where(r => r.PatientMoneyPackageId == id).SumAsync(r => r.Amount)
            - await db.Set<PatientBundlePayment>().Where(p => p.PatientMoneyPackageId == id).SumAsync(p => p.Amount)
            - await db.Set<PatientBundleConsuming>().Where(c => c.PatientMoneyPackageId == id).SumAsync(c => c.Amount);
        if (package != null)
            package.Balance = balance;
        await db.SaveChangesAsync();
        // True when no package is involved or the balance is zero or more. With consumptions of
        // 400 instead of 250, the balance is -100 and the result is false.
        return id == null || balance >= 0;
    }
}
