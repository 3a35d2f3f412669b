/*
 * Looks up a clinic's prescription drugs by name, ignoring case, together with any drugs requested
 * by id, in name order.
 */
using AutoMapper;
using ClinicModel.OperationRecordSection;
using HealthyPlusModel;
using HealthyPlusModel.OperationRecordSection.Prescription;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.MedicineSection
{
    public interface IMedicineService
    {
        Task<List<PrescriptionDrugViewModel>> SearchByTerm(string term, string includeIds, int clinicId, string clinicUserId);
    }

    /// <summary>
    /// Medicines are the clinic's prescription drugs; includeIds ("1,2") adds those drugs whatever the term.
    /// </summary>
    public class MedicineService(ClinicDbContext db, IMapper mapper) : IMedicineService
    {
        public async Task<List<PrescriptionDrugViewModel>> SearchByTerm(string term, string includeIds, int clinicId, string clinicUserId)
        {
            var ids = new List<int>();
            // Empty and padded parts are dropped, so " 3,,4 " gives 3 and 4. Any part that isn't a
            // number makes the whole call return null.
            foreach (var part in (includeIds ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (!int.TryParse(part, out var id))
                    return null;
                ids.Add(id);
            }
            // A null term becomes empty, which every name contains, so all of the clinic's drugs
            // are returned.
            term ??= "";
            var drugs = await db.Set<PrescriptionDrug>()
                .Where(d => d.ClinicId == clinicId && (d.Name.ToLower().Contains(term.ToLower()) || ids.Contains(d.PrescriptionDrugId)))
                .OrderBy(d => d.Name).ToListAsync();
            return mapper.Map<List<PrescriptionDrugViewModel>>(drugs);
        }
    }
}
