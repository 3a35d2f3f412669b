/*
 * Searches a clinic's medical operations, suggests text values from them, finds a patient's latest
 * operation, and forwards clinical notes to the AI parser. Each query starts from the
 * clinic-scoped Query, and filters run in the database before paging or limiting.
 */
using AutoMapper;
using HealthyPlusCore;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.MedicalOperationSection;

public interface IMedicalOperationService
{
    Task<SearchResponseViewModel> Search(MedicalOperationSearchModel model, int clinicId, string clinicUserId);
    Task<List<string>> SuggestByTerm(SuggestSearchModel model, int clinicId, string clinicUserId);
    Task<ParseClinicalNoteResponse> ParseClinicalNote(ParseClinicalNoteRequest model, int clinicId, string clinicUserId);
    Task<MedicalOperationViewModel> CheckPreviousMedicalOperation(int type, int patientId, int clinicId, string clinicUserId);
}

public class MedicalOperationService(ClinicDbContext db, IMapper mapper, IClinicalNoteAiParser parser)
    : BaseBusinessService<MedicalOperation, MedicalOperationViewModel>(db, mapper), IMedicalOperationService
{
    /// <summary>
    /// Allowed column names for the EF.Property call in SuggestByTerm, so a request can name only
    /// one of these four.
    /// </summary>
    private static readonly string[] SuggestFields = ["Complaint", "Diagnosis", "Treatment", "Note"];

    public Task<SearchResponseViewModel> Search(MedicalOperationSearchModel model, int clinicId, string clinicUserId)
    {
        // To becomes the next midnight and serves as an exclusive bound, so a To of 15:30 still
        // includes every operation on that day. From keeps its time as given.
        var to = model.To?.Date.AddDays(1);
        var query = Query(clinicId).Where(m => (model.PatientId == null || m.PatientId == model.PatientId)
            && (model.MedicalOperationTypeId == null || m.MedicalOperationTypeId == model.MedicalOperationTypeId)
            && (model.From == null || m.Date >= model.From) && (to == null || m.Date < to));
        return Page(query.OrderByDescending(m => m.Date).ThenByDescending(m => m.MedicalOperationId), model);
    }

    /// <summary>
    /// An unknown field returns null, not an empty list. A null term becomes empty, which matches
    /// every non-null value. Results are distinct, in alphabetical order, and at most 20.
    /// </summary>
    public async Task<List<string>> SuggestByTerm(SuggestSearchModel model, int clinicId, string clinicUserId)
    {
        if (!SuggestFields.Contains(model.Field))
            return null;
        var term = (model.Term ?? "").ToLower();
        return await Query(clinicId).Select(m => EF.Property<string>(m, model.Field)).Where(v => v != null && v.ToLower().Contains(term))
            .Distinct().OrderBy(v => v).Take(20).ToListAsync();
    }

    public Task<ParseClinicalNoteResponse> ParseClinicalNote(ParseClinicalNoteRequest model, int clinicId, string clinicUserId)
    {
        return parser.Parse(model.Note);
    }

    /// <summary>
    /// Picks the newest by date, and the larger id wins a tie. Returns null when the patient has no
    /// operation of that type.
    /// </summary>
    public async Task<MedicalOperationViewModel> CheckPreviousMedicalOperation(int type, int patientId, int clinicId, string clinicUserId)
    {
        var operation = await Query(clinicId).Where(m => m.MedicalOperationTypeId == type && m.PatientId == patientId)
            .OrderByDescending(m => m.Date).ThenByDescending(m => m.MedicalOperationId).FirstOrDefaultAsync();
        return operation == null ? null : mapper.Map<MedicalOperationViewModel>(operation);
    }
}
