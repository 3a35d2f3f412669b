/*
 * Manages a clinic's medical reps. Inserts and edits reach the base service only after a check
 * that the chosen promotional company belongs to the same clinic. Both searches share one term
 * filter: Search pages reps narrowed by term and company, and SearchByTerm returns an unpaged list
 * of reps that match the term or are asked for by id.
 */
using AutoMapper;
using ClinicModel.MedicalRepSection;
using HealthyPlusCore;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.MedicalRepSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.MedicalRepSection
{
    public interface IMedicalRepService : IBaseBusinessService<MedicalRep, MedicalRepViewModel>
    {
        Task<SearchResponseViewModel> Search(MedicalRepSearchModel model, int clinicId, string clinicUserId);
        Task<List<MedicalRepViewModel>> SearchByTerm(string term, string includeIds, int clinicId, string clinicUserId);
    }

    public class MedicalRepService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<MedicalRep, MedicalRepViewModel>(db, mapper), IMedicalRepService
    {
        public override async Task<MedicalRepViewModel> Insert(MedicalRepViewModel model, int clinicId, string clinicUserId)
        {
            // Returns null without calling the base insert when the company check fails, so a rep
            // can't be linked to a missing company or another clinic's company.
            return await CompanyValid(model, clinicId) ? await base.Insert(model, clinicId, clinicUserId) : null;
        }

        public override async Task<MedicalRepViewModel> Edit(MedicalRepViewModel model, int clinicId, string clinicUserId)
        {
            return await CompanyValid(model, clinicId) ? await base.Edit(model, clinicId, clinicUserId) : null;
        }

        public async Task<SearchResponseViewModel> Search(MedicalRepSearchModel model, int clinicId, string clinicUserId)
        {
            var query = Matching(Query(clinicId), model.Term);
            if (model.PromotionalCompanyId != null)
                query = query.Where(r => r.PromotionalCompanyId == model.PromotionalCompanyId);
            return await Page(query.OrderBy(r => r.Name), model);
        }

        public async Task<List<MedicalRepViewModel>> SearchByTerm(string term, string includeIds, int clinicId, string clinicUserId)
        {
            // An includeIds value that Ids rejects as null becomes an empty list here, so the call
            // still runs. The doctor and nurse searches return null in that case instead.
            var ids = Ids(includeIds) ?? [];
            // The term match is kept as an id subquery, so a rep comes back when it matches the
            // term or is listed in includeIds. A blank term matches every rep, so the whole clinic
            // list is returned.
            var matching = Matching(Query(clinicId), term).Select(r => r.MedicalRepId);
            var reps = await Query(clinicId).Where(r => matching.Contains(r.MedicalRepId) || ids.Contains(r.MedicalRepId))
                .OrderBy(r => r.Name).ToListAsync();
            return mapper.Map<List<MedicalRepViewModel>>(reps);
        }

        private static IQueryable<MedicalRep> Matching(IQueryable<MedicalRep> query, string term)
        {
            // The name match ignores case through ToLower on both sides, but the phone is matched
            // as typed. A null or whitespace term, such as "  ", leaves the query unfiltered.
            return string.IsNullOrWhiteSpace(term) ? query
                : query.Where(r => r.Name.ToLower().Contains(term.ToLower()) || r.Phone.Contains(term));
        }

        private async Task<bool> CompanyValid(MedicalRepViewModel model, int clinicId)
        {
            // A rep without a company passes. Otherwise a company with that id and the same
            // ClinicId must exist.
            return model.PromotionalCompanyId == null
                || await db.Set<PromotionalCompany>().AnyAsync(c => c.PromotionalCompanyId == model.PromotionalCompanyId && c.ClinicId == clinicId);
        }
    }
}
