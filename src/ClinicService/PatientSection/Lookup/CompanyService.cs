/*
 * Companies get the base CRUD service unchanged. The class binds the entity and view model types
 * to it.
 */
using AutoMapper;
using ClinicModel.PatientSection.Lookup;
using HealthyPlusCore;
using HealthyPlusModel;
using HealthyPlusModel.PatientSection.Lookup;

namespace ClinicService.PatientSection.Lookup;

public interface ICompanyService : IBaseBusinessService<Company, CompanyViewModel>
{
}

public class CompanyService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<Company, CompanyViewModel>(db, mapper), ICompanyService
{
}
