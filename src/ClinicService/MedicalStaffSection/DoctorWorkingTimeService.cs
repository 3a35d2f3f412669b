/*
 * Manages doctors' working times per branch, each with a list of exception rows. Query includes
 * the exceptions so they come with every working time read. Edit replaces the exception list
 * wholesale before the base edit, and Search pages rows by doctor and branch in schedule order.
 */
using AutoMapper;
using ClinicModel.MedicalStaffSection;
using HealthyPlusCore;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.MedicalStaffSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.MedicalStaffSection
{
    public interface IDoctorWorkingTimeService : IBaseBusinessService<DoctorWorkingTime, DoctorWorkingTimeViewModel>
    {
        Task<SearchResponseViewModel> Search(DoctorWorkingTimeSearchModel model, int clinicId, string clinicUserId);
    }

    public class DoctorWorkingTimeService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<DoctorWorkingTime, DoctorWorkingTimeViewModel>(db, mapper), IDoctorWorkingTimeService
    {
        protected override IQueryable<DoctorWorkingTime> Query(int clinicId)
        {
            return base.Query(clinicId).Include(w => w.DoctorWorkingTimeException);
        }

        public override async Task<DoctorWorkingTimeViewModel> Edit(DoctorWorkingTimeViewModel model, int clinicId, string clinicUserId)
        {
            var entity = await Find(model.DoctorWorkingTimeId, clinicId);
            if (entity == null)
                return null;
            // The stored exceptions are deleted and the incoming ones get id 0, so they are
            // inserted as new rows. An edit therefore replaces the full exception list.
            db.RemoveRange(entity.DoctorWorkingTimeException);
            model.DoctorWorkingTimeException?.ForEach(e => e.DoctorWorkingTimeExceptionId = 0);
            return await base.Edit(model, clinicId, clinicUserId);
        }

        public Task<SearchResponseViewModel> Search(DoctorWorkingTimeSearchModel model, int clinicId, string clinicUserId)
        {
            // Sorted by doctor, then Day, then From.
            return Page(Query(clinicId).Where(w => (model.DoctorId == null || w.DoctorId == model.DoctorId) && (model.ClinicBranchId == null || w.ClinicBranchId == model.ClinicBranchId))
                .OrderBy(w => w.DoctorId).ThenBy(w => w.Day).ThenBy(w => w.From), model);
        }
    }
}
