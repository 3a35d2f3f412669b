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

namespace ClinicService.PatientSection.PatientBundleSection
{
    public interface IPatientBundleService : IBaseBusinessService<PatientBundle, PatientBundleViewModel>
    {
        Task<SearchResponseViewModel> Search(PatientBundleSearchModel model, int clinicId, string clinicUserId);
        Task<string> ExportPatientBundleReport(PatientBundleSearchModel model, int clinicId, string clinicUserId, string lang);
        Task SetExpiredBundles(int clinicId);
        Task<PatientBundleViewModel> FixPaymentAllocation(int patientBundleId, int clinicId, string clinicUserId);
    }

    public class PatientBundleService(ClinicDbContext db, IMapper mapper, IPatientBundleHelper helper, IFileHelper fileHelper)
        : BaseBusinessService<PatientBundle, PatientBundleViewModel>(db, mapper), IPatientBundleService
    {
        protected override IQueryable<PatientBundle> Query(int clinicId)
        {
            return base.Query(clinicId).Include(p => p.PatientBundleConsumings);
        }

        public override Task<PatientBundleViewModel> GetById(int id, int clinicId, string clinicUserId)
        {
            return helper.Spread(id, clinicId);
        }

        public override async Task<PatientBundleViewModel> Insert(PatientBundleViewModel model, int clinicId, string clinicUserId)
        {
            var bundle = await db.Set<Bundle>().FirstOrDefaultAsync(b => b.BundleId == model.BundleId && b.ClinicId == clinicId);
            if (bundle == null)
                return null;
            bundle.IsLocked = true;
            return await Save(model, false, clinicId, clinicUserId);
        }

        public override Task<PatientBundleViewModel> Edit(PatientBundleViewModel model, int clinicId, string clinicUserId)
        {
            return Save(model, true, clinicId, clinicUserId);
        }

        private async Task<PatientBundleViewModel> Save(PatientBundleViewModel model, bool edit, int clinicId, string clinicUserId)
        {
            model.PatientBundleConsumings?.ForEach(c => c.PatientBundleConsumingId = 0);
            var saved = edit ? await base.Edit(model, clinicId, clinicUserId) : await base.Insert(model, clinicId, clinicUserId);
            return saved == null ? null : await helper.Spread(saved.PatientBundleId, clinicId);
        }

        public override async Task<bool> Delete(int id, int clinicId, string clinicUserId)
        {
            return !await db.Set<PatientBundlePayment>().AnyAsync(p => p.PatientBundleId == id) && await base.Delete(id, clinicId, clinicUserId);
        }

        public Task<SearchResponseViewModel> Search(PatientBundleSearchModel model, int clinicId, string clinicUserId)
        {
            return Page(Filter(model, clinicId).OrderByDescending(p => p.Date), model);
        }

        private IQueryable<PatientBundle> Filter(PatientBundleSearchModel model, int clinicId)
        {
            return Query(clinicId).Where(p => (model.PatientId == null || p.PatientId == model.PatientId) && (model.BundleId == null || p.BundleId == model.BundleId)
                && (model.IsExpired == null || p.IsExpired == model.IsExpired));
        }

        public async Task<string> ExportPatientBundleReport(PatientBundleSearchModel model, int clinicId, string clinicUserId, string lang)
        {
            var rows = await Filter(model, clinicId).OrderBy(p => p.Date)
                .Join(db.Set<Patient>(), p => p.PatientId, x => x.PatientId, (p, x) => new { p, x.FullName })
                .Join(db.Set<Bundle>(), p => p.p.BundleId, b => b.BundleId, (p, b) => new object[] { p.p.PatientBundleId, p.p.Date, p.FullName, b.Name, p.p.Price, p.p.Discount, p.p.Paid, p.p.ExpiryDate })
                .ToListAsync();
            return await fileHelper.WriteReport("PatientBundles.xls", ["No.", "Date", "Patient", "Bundle", "Price", "Discount", "Paid", "Expiry"], rows);
        }

        public async Task SetExpiredBundles(int clinicId)
        {
            await base.Query(clinicId).Where(p => p.ExpiryDate < DateTime.Now).ExecuteUpdateAsync(s => s.SetProperty(p => p.IsExpired, true));
        }

        public Task<PatientBundleViewModel> FixPaymentAllocation(int patientBundleId, int clinicId, string clinicUserId)
        {
            return helper.Spread(patientBundleId, clinicId);
        }
    }
}
