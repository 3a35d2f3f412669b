/*
 * Operation categories get the base CRUD service unchanged. The class binds the entity and view
 * model types to it.
 */
using AutoMapper;
using HealthyPlusCore;
using HealthyPlusCore.Models.OperationSection;
using HealthyPlusModel;
using HealthyPlusModel.OperationSection;

namespace ClinicService.OperationSection
{
    public interface IOperationCategoryService : IBaseBusinessService<OperationCategory, OperationCategoryViewModel>
    {
    }
    public class OperationCategoryService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<OperationCategory, OperationCategoryViewModel>(db, mapper), IOperationCategoryService
    {
    }
}
