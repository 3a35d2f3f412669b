/*
 * Pages a clinic's promotional companies in name order. A term narrows them by name, ignoring
 * case, or by phone as typed; insert, edit and delete come from the base service.
 */
using AutoMapper;
using ClinicModel.MedicalRepSection;
using HealthyPlusCore;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.MedicalRepSection;

namespace ClinicService.MedicalRepSection
{
    public interface IPromotionalCompanyService : IBaseBusinessService<PromotionalCompany, PromotionalCompanyViewModel>
    {
        Task<SearchResponseViewModel> Search(PromotionalCompanySearchModel model, int clinicId, string clinicUserId);
    }

    public class PromotionalCompanyService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<PromotionalCompany, PromotionalCompanyViewModel>(db, mapper), IPromotionalCompanyService
    {
        public async Task<SearchResponseViewModel> Search(PromotionalCompanySearchModel model, int clinicId, string clinicUserId)
        {
            var query = Query(clinicId);
            // A null or whitespace term lists every company.
            if (!string.IsNullOrWhiteSpace(model.Term))
                query = query.Where(c => c.Name.ToLower().Contains(model.Term.ToLower()) || c.Phone.Contains(model.Term));
            return await Page(query.OrderBy(c => c.Name), model);
        }
    }
}
