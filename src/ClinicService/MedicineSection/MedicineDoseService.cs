/*
 * Lists a clinic's medicine doses whose name contains the query, ignoring case, in name order.
 */
using AutoMapper;
using ClinicModel.MedicineSection;
using HealthyPlusCore;
using HealthyPlusModel;
using HealthyPlusModel.MedicineSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.MedicineSection
{
    public interface IMedicineDoseService : IBaseBusinessService<MedicineDose, MedicineDoseViewModel>
    {
        Task<List<MedicineDoseViewModel>> Search(string q, int clinicId, string clinicUserId);
    }

    public class MedicineDoseService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<MedicineDose, MedicineDoseViewModel>(db, mapper), IMedicineDoseService
    {
        public async Task<List<MedicineDoseViewModel>> Search(string q, int clinicId, string clinicUserId)
        {
            // A null query becomes empty, which every name contains, so all doses are returned.
            q ??= "";
            var doses = await Query(clinicId).Where(d => d.Name.ToLower().Contains(q.ToLower())).OrderBy(d => d.Name).ToListAsync();
            return mapper.Map<List<MedicineDoseViewModel>>(doses);
        }
    }
}
