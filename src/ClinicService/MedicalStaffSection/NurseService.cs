/*
 * Pages a clinic's nurses by a name substring, and returns nurses matching a term plus requested
 * ids, on top of the base CRUD.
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
    public interface INurseService : IBaseBusinessService<Nurse, NurseViewModel>
    {
        Task<SearchResponseViewModel> Search(NurseSearchModel model, int clinicId, string clinicUserId);
        Task<List<NurseViewModel>> SearchByTerm(string term, string includeIds, int clinicId, string clinicUserId);
    }

    public class NurseService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<Nurse, NurseViewModel>(db, mapper), INurseService
    {
        public Task<SearchResponseViewModel> Search(NurseSearchModel model, int clinicId, string clinicUserId)
        {
            return Page(Query(clinicId).Where(n => model.Name == null || n.Name.Contains(model.Name)).OrderBy(n => n.NurseId), model);
        }

        public async Task<List<NurseViewModel>> SearchByTerm(string term, string includeIds, int clinicId, string clinicUserId)
        {
            // An includeIds value that Ids rejects returns null instead of a list.
            var ids = Ids(includeIds);
            if (ids == null)
                return null;
            return mapper.Map<List<NurseViewModel>>(await Query(clinicId)
                .Where(n => (term != null && n.Name.Contains(term)) || ids.Contains(n.NurseId)).ToListAsync());
        }
    }
}
