/*
 * Reads patient notes with their Created and Modified navigations loaded through the Query
 * override. GetByPatientId reads through that query and returns one patient's notes, newest
 * CreatedDate first.
 */
using AutoMapper;
using ClinicModel.PatientSection;
using HealthyPlusCore;
using HealthyPlusModel;
using HealthyPlusModel.PatientSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.PatientSection;

public interface IPatientNoteService : IBaseBusinessService<PatientNote, PatientNoteViewModel>
{
    Task<List<PatientNoteViewModel>> GetByPatientId(int patientId, int clinicId);
}

public class PatientNoteService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<PatientNote, PatientNoteViewModel>(db, mapper), IPatientNoteService
{
    protected override IQueryable<PatientNote> Query(int clinicId)
    {
        return base.Query(clinicId).Include(n => n.Created).Include(n => n.Modified);
    }

    public async Task<List<PatientNoteViewModel>> GetByPatientId(int patientId, int clinicId)
    {
        return mapper.Map<List<PatientNoteViewModel>>(await Query(clinicId).Where(n => n.PatientId == patientId).OrderByDescending(n => n.CreatedDate).ToListAsync());
    }
}
