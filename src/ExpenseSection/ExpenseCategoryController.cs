/*
 * Binds expense categories to the generic business controller base and adds no actions; the
 * constructor only hands the injected service to ser.
 */
using ClinicModel.ExpenseSection;
using ClinicService.ExpenseSection;
using HealthyPlusModel.ExpenseSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.ExpenseSection;

public class ExpenseCategoryController : ApiBaseBusinessController<ExpenseCategory,
        ExpenseCategoryViewModel,
        IExpenseCategoryService>
{
    public ExpenseCategoryController(IExpenseCategoryService service)
    {
        ser = service;
    }
}
