/*
 * Lists a clinic's prescription drugs and checks drug ids sent with prescriptions and templates.
 * Search matches names case-insensitively and sorts by name. The static check is shared with the
 * prescription and template services, so they can validate items without an instance of this
 * service.
 */
using AutoMapper;
using ClinicModel.OperationRecordSection;
using ClinicModel.OperationRecordSection.Prescription;
using HealthyPlusCore;
using HealthyPlusModel;
using HealthyPlusModel.OperationRecordSection.Prescription;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.OperationRecordSection.Prescription
{
    public interface IPrescriptionDrugService : IBaseBusinessService<PrescriptionDrug, PrescriptionDrugViewModel>
    {
        Task<List<PrescriptionDrugViewModel>> Search(string q, int clinicId, string clinicUserId);
    }

    public class PrescriptionDrugService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<PrescriptionDrug, PrescriptionDrugViewModel>(db, mapper), IPrescriptionDrugService
    {
        public async Task<List<PrescriptionDrugViewModel>> Search(string q, int clinicId, string clinicUserId)
        {
            // A null term becomes empty text, which every name contains, so the search lists all
            // of the clinic's drugs.
            q ??= "";
            var drugs = await Query(clinicId).Where(d => d.Name.ToLower().Contains(q.ToLower())).OrderBy(d => d.Name).ToListAsync();
            return mapper.Map<List<PrescriptionDrugViewModel>>(drugs);
        }

        public static async Task<bool> AllInClinic(ClinicDbContext db, IEnumerable<OperationRecordPrescriptionItemViewModel> items, int clinicId)
        {
            // Duplicates are removed so that the count below can be compared with the number of
            // distinct ids. Items with ids [3, 3, 7] give [3, 7] and need exactly 2 matching
            // drugs. An empty item list gives 0 = 0, which is true.
            var ids = items.Select(i => i.PrescriptionDrugId).Distinct().ToList();
            return await db.Set<PrescriptionDrug>().CountAsync(d => d.ClinicId == clinicId && ids.Contains(d.PrescriptionDrugId)) == ids.Count;
        }
    }
}
