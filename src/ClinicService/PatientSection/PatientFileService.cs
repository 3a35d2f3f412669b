/*
 * Stores files attached to patients and searches them. Insert checks that the patient and any
 * linked operation record belong to the clinic before delegating to the base insert. Search
 * narrows the query step by step with each optional filter.
 */
using AutoMapper;
using ClinicModel.PatientSection;
using HealthyPlusCore;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.PatientSection;
using HealthyPlusModel;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.PatientSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.PatientSection
{
    public interface IPatientFileService : IBaseBusinessService<PatientFile, PatientFileViewModel>
    {
        Task<SearchResponseViewModel> Search(PatientFileSearchModel model, int clinicId, string clinicUserId);
    }

    public class PatientFileService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<PatientFile, PatientFileViewModel>(db, mapper), IPatientFileService
    {
        /// <summary>
        /// Returns null and saves nothing when the patient is not in this clinic. It does the same
        /// when an OperationRecordId is given that does not belong to both this clinic and this
        /// patient.
        /// </summary>
        public override async Task<PatientFileViewModel> Insert(PatientFileViewModel model, int clinicId, string clinicUserId)
        {
            if (!await db.Set<Patient>().AnyAsync(p => p.PatientId == model.PatientId && p.ClinicId == clinicId))
                return null;
            if (model.OperationRecordId.HasValue && !await db.Set<OperationRecord>()
                .AnyAsync(r => r.OperationRecordId == model.OperationRecordId && r.ClinicId == clinicId && r.PatientId == model.PatientId))
                return null;
            return await base.Insert(model, clinicId, clinicUserId);
        }

        public Task<SearchResponseViewModel> Search(PatientFileSearchModel model, int clinicId, string clinicUserId)
        {
            var query = Query(clinicId);
            if (model.PatientId.HasValue)
                query = query.Where(f => f.PatientId == model.PatientId);
            if (model.OperationRecordId.HasValue)
                query = query.Where(f => f.OperationRecordId == model.OperationRecordId);
            // This is a case-insensitive substring match, and a blank or whitespace-only name
            // means no name filter.
            if (!string.IsNullOrWhiteSpace(model.Name))
                query = query.Where(f => f.Name.ToLower().Contains(model.Name.ToLower()));
            // The highest PatientFileId comes first.
            return Page(query.OrderByDescending(f => f.PatientFileId), model);
        }
    }
}
