using AutoMapper;
using ClinicModel.PatientSection.PatientBundleSection;
using ClinicService.PatientSection.PatientBundleSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.PatientSection.PatientBundleSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.PatientSection.PatientBundleSection
{
    public interface IPatientBundleItemTransferService : IBaseBusinessService<PatientBundleItemTransfer, PatientBundleItemTransferViewModel>
    {
        Task<List<PatientBundleItemTransferViewModel>> GetByPatientBundelItemId(int patientBundelId, int bundleItemId, int clinicId, string clinicUserId);
        Task<SearchResponseViewModel> Search(PatientBundleItemTransferSearchModel model, int clinicId, string clinicUserId);
    }

    public class PatientBundleItemTransferService(ClinicDbContext db, IMapper mapper, IPatientBundleHelper helper)
        : BaseBusinessService<PatientBundleItemTransfer, PatientBundleItemTransferViewModel>(db, mapper), IPatientBundleItemTransferService
    {
        protected override IQueryable<PatientBundleItemTransfer> Query(int clinicId)
        {
            return base.Query(clinicId).Include(t => t.PatientBundleItemTransferConsumings);
        }

        public override async Task<PatientBundleItemTransferViewModel> Insert(PatientBundleItemTransferViewModel model, int clinicId, string clinicUserId)
        {
            var item = (await helper.Spread(model.PatientBundleId, clinicId))?.Items.FirstOrDefault(i => i.BundleItemId == model.BundleItemId);
            if (item == null || model.Count <= 0 || model.Count > item.Remaining)
                return null;
            model.PatientBundleItemTransferConsumings?.ForEach(c => c.PatientBundleItemTransferConsumingId = 0);
            return await base.Insert(model, clinicId, clinicUserId);
        }

        public override Task<PatientBundleItemTransferViewModel> Edit(PatientBundleItemTransferViewModel model, int clinicId, string clinicUserId)
        {
            model.PatientBundleItemTransferConsumings?.ForEach(c => c.PatientBundleItemTransferConsumingId = 0);
            return base.Edit(model, clinicId, clinicUserId);
        }

        public async Task<List<PatientBundleItemTransferViewModel>> GetByPatientBundelItemId(int patientBundelId, int bundleItemId, int clinicId, string clinicUserId)
        {
            return mapper.Map<List<PatientBundleItemTransferViewModel>>(await Query(clinicId)
                .Where(t => t.PatientBundleId == patientBundelId && t.BundleItemId == bundleItemId).OrderBy(t => t.Date).ToListAsync());
        }

        public Task<SearchResponseViewModel> Search(PatientBundleItemTransferSearchModel model, int clinicId, string clinicUserId)
        {
            return Page(Query(clinicId).Where(t => (model.PatientBundleId == null || t.PatientBundleId == model.PatientBundleId)
                && (model.ToPatientId == null || t.ToPatientId == model.ToPatientId)).OrderByDescending(t => t.Date), model);
        }
    }
}
