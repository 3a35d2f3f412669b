/*
 * Provides CRUD services for drug categories, drug companies and units. Each class only binds an
 * entity and its view model to the base business service and its interface, and adds no rules of
 * its own.
 */
using AutoMapper;
using ClinicModel.DrugSection;
using HealthyPlusCore;
using HealthyPlusModel;
using HealthyPlusModel.DrugSection;

namespace ClinicService.DrugSection
{
    public interface IDrugCategoryService : IBaseBusinessService<DrugCategory, DrugCategoryViewModel>
    {
    }
    public interface IDrugCompanyService : IBaseBusinessService<DrugCompany, DrugCompanyViewModel>
    {
    }
    public interface IUnitService : IBaseBusinessService<Unit, UnitViewModel>
    {
    }
    public class DrugCategoryService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<DrugCategory, DrugCategoryViewModel>(db, mapper), IDrugCategoryService
    {
    }
    public class DrugCompanyService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<DrugCompany, DrugCompanyViewModel>(db, mapper), IDrugCompanyService
    {
    }
    public class UnitService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<Unit, UnitViewModel>(db, mapper), IUnitService
    {
    }
}
