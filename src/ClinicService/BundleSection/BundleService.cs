/*
 * Manages a clinic's bundles of items on top of the shared business-service base and guards
 * changes with a lock flag. Reads go through Query, which loads each bundle with its items. Edit
 * and Delete first look the bundle up and refuse a locked or missing one. RemoveLock clears the
 * flag directly in the database.
 */
using AutoMapper;
using ClinicModel.BundleSection;
using HealthyPlusCore;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.BundleSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.BundleSection;

public interface IBundleService : IBaseBusinessService<Bundle, BundleViewModel>
{
    Task<SearchResponseViewModel> Search(BundleSearchModel model, int clinicId, string clinicUserId);
    Task<List<BundleViewModel>> SearchByTerm(string term, string includeIds, bool topLevelOnly, int clinicId, string clinicUserId);
    Task<bool> RemoveLock(int bundleId, int clinicId, string clinicUserId);
}

public class BundleService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<Bundle, BundleViewModel>(db, mapper), IBundleService
{
    /// <summary>
    /// Every read through this service loads BundleItems with the bundle, including the Find calls
    /// in Edit and Delete.
    /// </summary>
    protected override IQueryable<Bundle> Query(int clinicId) => base.Query(clinicId).Include(b => b.BundleItems);

    public override async Task<BundleViewModel> Edit(BundleViewModel model, int clinicId, string clinicUserId)
    {
        // A missing bundle gives null and a locked one gives true. Both differ from false, so Edit
        // returns null in either case.
        if ((await Find(model.BundleId, clinicId))?.IsLocked != false)
            return null;
        // The caller's lock value is ignored, so an edited bundle is always saved unlocked.
        model.IsLocked = false;
        // Item ids are zeroed before the base edit, so no incoming item carries an existing key.
        model.BundleItems?.ForEach(i => i.BundleItemId = 0);
        return await base.Edit(model, clinicId, clinicUserId);
    }

    /// <summary>
    /// The &amp;&amp; short-circuits, so the base delete runs only for a found bundle that is not
    /// locked.
    /// </summary>
    public override async Task<bool> Delete(int id, int clinicId, string clinicUserId) => (await Find(id, clinicId))?.IsLocked == false && await base.Delete(id, clinicId, clinicUserId);

    public Task<SearchResponseViewModel> Search(BundleSearchModel model, int clinicId, string clinicUserId) =>
        Page(Query(clinicId).Where(b => model.Name == null || b.Name.Contains(model.Name)).OrderBy(b => b.Name), model);

    public async Task<List<BundleViewModel>> SearchByTerm(string term, string includeIds, bool topLevelOnly, int clinicId, string clinicUserId)
    {
        var ids = Ids(includeIds) ?? [];
        // A null term matches every bundle. Otherwise a bundle matches on a case-insensitive name
        // match or on its id appearing in includeIds. topLevelOnly drops any bundle that appears
        // as an included item of another bundle.
        return mapper.Map<List<BundleViewModel>>(await Query(clinicId).Where(b => (term == null || b.Name.ToLower().Contains(term.ToLower()) || ids.Contains(b.BundleId))
            && !(topLevelOnly && db.Set<BundleItem>().Any(i => i.IncludedBundleId == b.BundleId))).OrderBy(b => b.Name).ToListAsync());
    }

    /// <summary>
    /// Uses base.Query, which skips the Include, and updates in one statement without loading rows.
    /// Returns true when at least one row changed.
    /// </summary>
    public async Task<bool> RemoveLock(int bundleId, int clinicId, string clinicUserId) =>
        await base.Query(clinicId).Where(b => b.BundleId == bundleId).ExecuteUpdateAsync(s => s.SetProperty(b => b.IsLocked, false)) > 0;
}
