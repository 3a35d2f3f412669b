/*
 * Serves reception notes through the shared business-service base. It widens the base clinic query
 * so that each note's Created and Modified navigations are loaded for the mapped view models.
 */
using AutoMapper;
using ClinicModel.PatientSection;
using HealthyPlusCore;
using HealthyPlusModel;
using HealthyPlusModel.PatientSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.PatientSection;

public interface IReceptionNoteService : IBaseBusinessService<ReceptionNote, ReceptionNoteViewModel>
{
    Task<List<ReceptionNoteViewModel>> GetByPatientId(int patientId, int clinicId);
}

public class ReceptionNoteService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<ReceptionNote, ReceptionNoteViewModel>(db, mapper), IReceptionNoteService
{
    protected override IQueryable<ReceptionNote> Query(int clinicId)
    {
        return base.Query(clinicId).Include(n => n.Created).Include(n => n.Modified);
    }

    public async Task<List<ReceptionNoteViewModel>> GetByPatientId(int patientId, int clinicId)
    {
        // Filtering and newest-first ordering run in the database through the widened query, and a
        // patient with no notes gets an empty list.
        return mapper.Map<List<ReceptionNoteViewModel>>(await Query(clinicId).Where(n => n.PatientId == patientId).OrderByDescending(n => n.CreatedDate).ToListAsync());
    }
}
