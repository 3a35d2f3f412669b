/*
 * Exposes plain CRUD for a clinic's expense categories through the base business service, with no
 * added rules.
 */
using AutoMapper;
using ClinicModel.ExpenseSection;
using HealthyPlusCore;
using HealthyPlusModel;
using HealthyPlusModel.ExpenseSection;

namespace ClinicService.ExpenseSection
{
    public interface IExpenseCategoryService : IBaseBusinessService<ExpenseCategory, ExpenseCategoryViewModel>
    {
    }
    public class ExpenseCategoryService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<ExpenseCategory, ExpenseCategoryViewModel>(db, mapper), IExpenseCategoryService
    {
    }
}
