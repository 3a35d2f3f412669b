/*
 * Reads and validates transfers of a patient bundle item to another patient. The Query override
 * loads each transfer's PatientBundleItemTransferConsumings, and both the per-item listing and the
 * paged search read through it. The Apply override decides whether a transfer stands by
 * recomputing its bundle with helper.Spread.
 */
using AutoMapper;
using ClinicModel.PatientSection.PatientBundleSection;
using ClinicService.PatientSection.PatientBundleSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.PatientSection.PatientBundleSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.PatientSection.PatientBundleSection;

public interface IPatientBundleItemTransferService : IBaseBusinessService<PatientBundleItemTransfer, PatientBundleItemTransferViewModel>
{
    Task<List<PatientBundleItemTransferViewModel>> GetByPatientBundelItemId(int patientBundelId, int bundleItemId, int clinicId, string clinicUserId);
    Task<SearchResponseViewModel> Search(PatientBundleItemTransferSearchModel model, int clinicId, string clinicUserId);
}

public class PatientBundleItemTransferService(ClinicDbContext db, IMapper mapper, IPatientBundleHelper helper)
    : CheckedService<PatientBundleItemTransfer, PatientBundleItemTransferViewModel>(db, mapper), IPatientBundleItemTransferService
{
    protected override IQueryable<PatientBundleItemTransfer> Query(int clinicId) => base.Query(clinicId).Include(t => t.PatientBundleItemTransferConsumings);

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, a deletion passes without calling Spread.
    /// Otherwise Count must be above zero, and Spread must return a bundle whose item with this
    /// BundleItemId has a Remaining of zero or more. A null bundle or no matching item makes the ?.
    /// chain yield null, and == true turns that into false. For example, if Spread reports
    /// Remaining -1 for the item, the transfer is rejected.
    /// </summary>
    protected override async Task<bool> Apply(PatientBundleItemTransfer t, bool deleted, int clinicId, string clinicUserId) =>
        deleted || t.Count > 0 && (await helper.Spread(t.PatientBundleId, clinicId))?.Items.Any(i => i.BundleItemId == t.BundleItemId && i.Remaining >= 0) == true;

    public async Task<List<PatientBundleItemTransferViewModel>> GetByPatientBundelItemId(int patientBundelId, int bundleItemId, int clinicId, string clinicUserId) =>
        mapper.Map<List<PatientBundleItemTransferViewModel>>(await Query(clinicId).Where(t => t.PatientBundleId == patientBundelId && t.BundleItemId == bundleItemId).ToListAsync());

    /// <summary>
    /// Each filter is skipped when its model value is null, so an empty model pages every transfer
    /// from Query, newest Date first.
    /// </summary>
    public Task<SearchResponseViewModel> Search(PatientBundleItemTransferSearchModel model, int clinicId, string clinicUserId) =>
        Page(Query(clinicId).Where(t => (model.PatientBundleId == null || t.PatientBundleId == model.PatientBundleId) && (model.ToPatientId == null || t.ToPatientId == model.ToPatientId))
            .OrderByDescending(t => t.Date), model);
}
