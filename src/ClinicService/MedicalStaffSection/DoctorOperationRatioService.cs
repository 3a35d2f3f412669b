/*
 * Stores a doctor's share rules per operation or per operation category, and applies them to
 * operation records. Query loads each rule with its operation and category, and Search pages rules
 * by doctor, operation and category. UpdateDoctorRatio picks the best-fitting rule for one record
 * and writes the resulting DoctorRatio.
 */
using AutoMapper;
using ClinicModel.MedicalStaffSection;
using HealthyPlusCore;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.OperationRecordSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.MedicalStaffSection
{
    public interface IDoctorOperationRatioService : IBaseBusinessService<DoctorOperationRatio, DoctorOperationRatioViewModel>
    {
        Task<SearchResponseViewModel> Search(DoctorOperationRatioSearchModel model, int clinicId, string clinicUserId);
        Task<bool> UpdateDoctorRatio(int operationRecordId, int clinicId, string clinicUserId);
    }

    public class DoctorOperationRatioService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<DoctorOperationRatio, DoctorOperationRatioViewModel>(db, mapper), IDoctorOperationRatioService
    {
        protected override IQueryable<DoctorOperationRatio> Query(int clinicId)
        {
            return base.Query(clinicId).Include(r => r.Operation).Include(r => r.OperationCategory);
        }

        public Task<SearchResponseViewModel> Search(DoctorOperationRatioSearchModel model, int clinicId, string clinicUserId)
        {
            return Page(Query(clinicId).Where(r => (model.DoctorId == null || r.DoctorId == model.DoctorId) && (model.OperationId == null || r.OperationId == model.OperationId)
                && (model.OperationCategoryId == null || r.OperationCategoryId == model.OperationCategoryId)).OrderBy(r => r.DoctorOperationRatioId), model);
        }

        public async Task<bool> UpdateDoctorRatio(int operationRecordId, int clinicId, string clinicUserId)
        {
            // The record's Operation is loaded because its category is needed to match
            // category-wide rules. A missing record, or one from another clinic, returns false.
            var record = await db.Set<OperationRecord>().Include(r => r.Operation).FirstOrDefaultAsync(r => r.OperationRecordId == operationRecordId && r.ClinicId == clinicId);
            if (record == null)
                return false;
            // A rule matches on the exact operation, or on the operation's category when the rule
            // has no operation. Ordering by OperationId == null sorts false first, so an
            // operation-specific rule beats a category rule.
            var ratio = await db.Set<DoctorOperationRatio>()
                .Where(r => r.ClinicId == clinicId && r.DoctorId == record.DoctorId
                    && (r.OperationId == record.OperationId || (r.OperationId == null && r.OperationCategoryId == record.Operation.OperationCategoryId)))
                .OrderBy(r => r.OperationId == null).FirstOrDefaultAsync();
            // With no rule the ratio is 0. A percentage rule applies to price after discount:
            // price 500, discount 100 and ratio 20 give 80. Otherwise Ratio is a fixed amount.
            record.DoctorRatio = ratio == null ? 0 : ratio.IsPercentage ? (record.Price - record.Discount) * ratio.Ratio / 100 : ratio.Ratio;
            await db.SaveChangesAsync();
            return true;
        }
    }
}
