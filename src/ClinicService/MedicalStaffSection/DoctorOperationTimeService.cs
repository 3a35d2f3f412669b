/*
 * Works out how long a doctor takes for operations. A doctor-specific time wins, otherwise the
 * operation's default duration is used, and the list overload adds these up per operation. Search
 * pages the time rows by doctor and operation.
 */
using AutoMapper;
using ClinicModel.MedicalStaffSection;
using HealthyPlusCore;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.OperationSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.MedicalStaffSection
{
    public interface IDoctorOperationTimeService : IBaseBusinessService<DoctorOperationTime, DoctorOperationTimeViewModel>
    {
        Task<SearchResponseViewModel> Search(DoctorOperationTimeSearchModel model, int clinicId, string clinicUserId);
        Task<int?> CalculateDoctorOperationTime(int operationId, int doctorId, int clinicId, string clinicUserId);
        Task<int?> CalculateDoctorOperationTime(List<int> operationList, int doctorId, int clinicId, string clinicUserId);
    }

    public class DoctorOperationTimeService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<DoctorOperationTime, DoctorOperationTimeViewModel>(db, mapper), IDoctorOperationTimeService
    {
        public Task<SearchResponseViewModel> Search(DoctorOperationTimeSearchModel model, int clinicId, string clinicUserId)
        {
            return Page(Query(clinicId).Where(t => (model.DoctorId == null || t.DoctorId == model.DoctorId) && (model.OperationId == null || t.OperationId == model.OperationId))
                .OrderBy(t => t.DoctorOperationTimeId), model);
        }

        public async Task<int?> CalculateDoctorOperationTime(int operationId, int doctorId, int clinicId, string clinicUserId)
        {
            // The cast to int? makes a missing row yield null instead of 0, so the fallback
            // applies only when the doctor has no specific time.
            var time = await Query(clinicId).Where(t => t.OperationId == operationId && t.DoctorId == doctorId).Select(t => (int?)t.Time).FirstOrDefaultAsync();
            // The default is read only from an operation of the same clinic.
            return time ?? await db.Set<Operation>().Where(o => o.OperationId == operationId && o.ClinicId == clinicId).Select(o => o.DefaultDuration).FirstOrDefaultAsync();
        }

        public async Task<int?> CalculateDoctorOperationTime(List<int> operationList, int doctorId, int clinicId, string clinicUserId)
        {
            var total = 0;
            // A null or empty list totals 0. Each entry is looked up separately, so a repeated
            // operation id counts again.
            foreach (var operationId in operationList ?? new List<int>())
            {
                var time = await CalculateDoctorOperationTime(operationId, doctorId, clinicId, clinicUserId);
                // One operation with no known time makes the whole result null instead of a
                // partial sum. Times 30 and 45 give 75, but 30 and an unknown time give null.
                if (time == null)
                    return null;
                total += time.Value;
            }
            return total;
        }
    }
}
