/*
 * Keeps each clinic expense paired with a cash money transaction for the negated amount. Insert
 * and Edit both go through Save, which checks that the category and branch belong to the clinic,
 * then runs the base save and replaces the expense's money transaction inside one database
 * transaction. Delete removes the money transaction and the expense together in the same way.
 * Filter supplies the shared query for the paged search and the report export.
 */
using AutoMapper;
using ClinicModel.ExpenseSection;
using ClinicService.ClinicSection.Helper;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.ExpenseSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.ExpenseSection
{
    public interface IExpenseService : IBaseBusinessService<Expense, ExpenseViewModel>
    {
        Task<SearchResponseViewModel> Search(ExpenseSearchModel model, int clinicId, string clinicUserId);
        Task<string> ExportExpenseReport(ExpenseSearchModel model, int clinicId, string clinicUserId, string language);
    }

    public class ExpenseService(ClinicDbContext db, IMapper mapper, IMoneyTransactionHelper moneyHelper, IFileHelper fileHelper)
        : BaseBusinessService<Expense, ExpenseViewModel>(db, mapper), IExpenseService
    {
        public override async Task<ExpenseViewModel> Insert(ExpenseViewModel model, int clinicId, string clinicUserId)
        {
            return await Save(model, clinicId, () => base.Insert(model, clinicId, clinicUserId), clinicUserId);
        }

        public override async Task<ExpenseViewModel> Edit(ExpenseViewModel model, int clinicId, string clinicUserId)
        {
            return await Save(model, clinicId, () => base.Edit(model, clinicId, clinicUserId), clinicUserId);
        }

        /// <summary>
        /// The money transaction is removed first. If the base delete fails, the database
        /// transaction is disposed without a commit, so that removal is rolled back too.
        /// </summary>
        public override async Task<bool> Delete(int id, int clinicId, string clinicUserId)
        {
            await using var transaction = await db.Database.BeginTransactionAsync();
            await moneyHelper.Remove(MoneyTransactionTypeEnum.Expense, id, clinicId);
            if (!await base.Delete(id, clinicId, clinicUserId))
                return false;
            await transaction.CommitAsync();
            return true;
        }

        /// <summary>
        /// The category and branch are checked before any transaction opens; a null result means
        /// either check failed or a later step failed.
        /// </summary>
        private async Task<ExpenseViewModel> Save(ExpenseViewModel model, int clinicId, Func<Task<ExpenseViewModel>> save, string clinicUserId)
        {
            if (!await db.Set<ExpenseCategory>().AnyAsync(c => c.ExpenseCategoryId == model.ExpenseCategoryId && c.ClinicId == clinicId)
                || !await db.Set<ClinicBranch>().AnyAsync(b => b.ClinicBranchId == model.ClinicBranchId && b.ClinicId == clinicId))
                return null;
            await using var transaction = await db.Database.BeginTransactionAsync();
            var saved = await save();
            // Returning before CommitAsync leaves the transaction uncommitted, and disposing it
            // rolls back anything already written.
            if (saved == null)
                return null;
            // Clears any money transaction already recorded for this expense before adding the
            // current one, so an edited amount or date replaces the earlier entry.
            await moneyHelper.Remove(MoneyTransactionTypeEnum.Expense, saved.ExpenseId, clinicId);
            // An expense of 250 is recorded as a cash transaction of −250. A null result from Add
            // aborts without a commit, which undoes the expense save.
            if (await moneyHelper.Add(MoneyTransactionTypeEnum.Expense, saved.ExpenseId, -saved.Amount, PaymentMethodEnum.Cash,
                    saved.ClinicBranchId, saved.ClinicLockerId, saved.Date, clinicId, clinicUserId, saved.Note) == null)
                return null;
            await transaction.CommitAsync();
            return saved;
        }

        private IQueryable<Expense> Filter(ExpenseSearchModel model, int clinicId)
        {
            var query = Query(clinicId);
            // The date bounds compare stored values as they are and are both inclusive.
            if (model.DateFrom != null)
                query = query.Where(e => e.Date >= model.DateFrom);
            if (model.DateTo != null)
                query = query.Where(e => e.Date <= model.DateTo);
            if (model.ExpenseCategoryId != null)
                query = query.Where(e => e.ExpenseCategoryId == model.ExpenseCategoryId);
            if (model.ClinicBranchId != null)
                query = query.Where(e => e.ClinicBranchId == model.ClinicBranchId);
            // Newest date first, with ExpenseId descending to order expenses that share a date.
            return query.OrderByDescending(e => e.Date).ThenByDescending(e => e.ExpenseId);
        }

        public async Task<SearchResponseViewModel> Search(ExpenseSearchModel model, int clinicId, string clinicUserId)
        {
            return await Page(Filter(model, clinicId), model);
        }

        public async Task<string> ExportExpenseReport(ExpenseSearchModel model, int clinicId, string clinicUserId, string language)
        {
            // Rows are built inside the query; headers are Arabic when language is "ar" and
            // English otherwise.
            var rows = await Filter(model, clinicId)
                .Select(e => new object[] { e.Date.ToString("yyyy-MM-dd"), e.ExpenseCategory.Name, e.ClinicBranch.Name, e.Amount, e.Note })
                .ToListAsync();
            var headers = language == "ar"
                ? new[] { "التاريخ", "البند", "الفرع", "المبلغ", "ملاحظات" }
                : new[] { "Date", "Category", "Branch", "Amount", "Note" };
            return await fileHelper.WriteReport("ExpenseReport.xls", headers, rows);
        }
    }
}
