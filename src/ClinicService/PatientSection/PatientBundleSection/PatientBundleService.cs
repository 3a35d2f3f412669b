/*
 * Manages patient bundles: checks on save and delete, reads through helper.Spread, a filtered
 * paged search, a spreadsheet export and a bulk expiry update. Filter is shared by Search and the
 * export, so both apply the same PatientId and IsExpired conditions. GetById and
 * FixPaymentAllocation both return Spread's view model, the same one Apply requires to be non-null
 * on save.
 */
using AutoMapper;
using ClinicModel.PatientSection.PatientBundleSection;
using ClinicService.PatientSection.PatientBundleSection.Helper;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusCore;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.BundleSection;
using HealthyPlusModel.PatientSection;
using HealthyPlusModel.PatientSection.PatientBundleSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.PatientSection.PatientBundleSection;

public interface IPatientBundleService : IBaseBusinessService<PatientBundle, PatientBundleViewModel>
{
    Task<SearchResponseViewModel> Search(PatientBundleSearchModel model, int clinicId, string clinicUserId);
    Task<string> ExportPatientBundleReport(PatientBundleSearchModel model, int clinicId, string clinicUserId, string lang);
    Task SetExpiredBundles(int clinicId);
    Task<PatientBundleViewModel> FixPaymentAllocation(int patientBundleId, int clinicId, string clinicUserId);
}

public class PatientBundleService(ClinicDbContext db, IMapper mapper, IPatientBundleHelper helper, IFileHelper fileHelper)
    : CheckedService<PatientBundle, PatientBundleViewModel>(db, mapper), IPatientBundleService
{
    /// <summary>
    /// On delete, the bundle is allowed only while it has no PatientBundlePayment rows. On save,
    /// the Bundle with this BundleId in this clinic is marked IsLocked. If no row matched, the
    /// update count is 0 and the check fails before Spread runs. Spread must then return a non-null
    /// bundle. ExecuteUpdateAsync runs directly against the database, outside SaveChanges.
    /// </summary>
    protected override async Task<bool> Apply(PatientBundle pb, bool deleted, int clinicId, string clinicUserId) => deleted
        ? !await db.Set<PatientBundlePayment>().AnyAsync(p => p.PatientBundleId == pb.PatientBundleId)
        : await db.Set<Bundle>().Where(b => b.BundleId == pb.BundleId && b.ClinicId == clinicId).ExecuteUpdateAsync(s => s.SetProperty(b => b.IsLocked, true)) > 0
            && await helper.Spread(pb.PatientBundleId, clinicId) != null;

    /// <summary>
    /// Overrides the base read so a single bundle comes back as computed by Spread.
    /// </summary>
    public override Task<PatientBundleViewModel> GetById(int id, int clinicId, string clinicUserId) => helper.Spread(id, clinicId);

    public Task<PatientBundleViewModel> FixPaymentAllocation(int patientBundleId, int clinicId, string clinicUserId) => helper.Spread(patientBundleId, clinicId);

    public Task<SearchResponseViewModel> Search(PatientBundleSearchModel model, int clinicId, string clinicUserId) => Page(Filter(model, clinicId).OrderByDescending(p => p.Date), model);

    /// <summary>
    /// A null PatientId or IsExpired in the model drops that condition.
    /// </summary>
    private IQueryable<PatientBundle> Filter(PatientBundleSearchModel model, int clinicId) =>
        Query(clinicId).Where(p => (model.PatientId == null || p.PatientId == model.PatientId) && (model.IsExpired == null || p.IsExpired == model.IsExpired));

    /// <summary>
    /// The headers depend on lang, and any value other than "ar" gives the English set. Rows are
    /// inner-joined to Patient and Bundle by id, so a bundle missing either row is left out. Rows
    /// are ordered oldest first, unlike Search. The seven values in each row line up with the seven
    /// headers.
    /// </summary>
    public async Task<string> ExportPatientBundleReport(PatientBundleSearchModel model, int clinicId, string clinicUserId, string lang) =>
        await fileHelper.WriteReport("PatientBundles.xls", lang == "ar" ? ["التاريخ", "المريض", "الباقة", "السعر", "الخصم", "المدفوع", "تاريخ الانتهاء"]
            : ["Date", "Patient", "Bundle", "Price", "Discount", "Paid", "Expiry"], await (from p in Filter(model, clinicId)
                join patient in db.Set<Patient>() on p.PatientId equals patient.PatientId join bundle in db.Set<Bundle>() on p.BundleId equals bundle.BundleId
                orderby p.Date select new object[] { p.Date, patient.FullName, bundle.Name, p.Price, p.Discount, p.Paid, p.ExpiryDate }).ToListAsync());

    /// <summary>
    /// Sets IsExpired on every bundle from Query whose ExpiryDate is before the server's local
    /// time, in one bulk update. Rows that are already expired are set again, and this method never
    /// clears IsExpired.
    /// </summary>
    public Task SetExpiredBundles(int clinicId) => Query(clinicId).Where(p => p.ExpiryDate < DateTime.Now).ExecuteUpdateAsync(s => s.SetProperty(p => p.IsExpired, true));
}
