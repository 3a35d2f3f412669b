/*
 * Records payments from companies and keeps one clinic cash movement per payment, of type company
 * payment, under the payment's id. Insert and edit validate the amount and the company, then save
 * inside a transaction that commits only when the cash movement is added. An edit replaces the old
 * movement with a new one. A delete removes the payment and then its movement. Search pages the
 * payments newest first, and the statistics come from the companies statistics helper.
 */
using AutoMapper;
using ClinicModel.PatientSection.Lookup;
using ClinicService.ClinicSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.PatientSection.Lookup;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.PatientSection.Lookup;

public interface ICompanyMoneyTransactionService : IBaseBusinessService<CompanyMoneyTransaction, CompanyMoneyTransactionViewModel>
{
    Task<SearchResponseViewModel> Search(CompanyMoneyTransactionsSearchModel model, int clinicId, string clinicUserId);
    Task<List<CompanySummaryViewModel>> Statistics(CompanyMoneyTransactionsSearchModel model, int clinicId, string clinicUserId);
}

/// <summary>
/// Money a company pays the clinic; each payment has its clinic cash movement.
/// </summary>
public class CompanyMoneyTransactionService(ClinicDbContext db, IMapper mapper, IMoneyTransactionHelper moneyHelper, ICompaniesStatisticsHelper statisticsHelper)
    : BaseBusinessService<CompanyMoneyTransaction, CompanyMoneyTransactionViewModel>(db, mapper), ICompanyMoneyTransactionService
{
    public override async Task<CompanyMoneyTransactionViewModel> Insert(CompanyMoneyTransactionViewModel model, int clinicId, string clinicUserId)
    {
        if (!await Valid(model, clinicId))
            return null;
        // The payment must be saved first, because the cash movement is keyed by the new payment
        // id.
        await using var transaction = await db.Database.BeginTransactionAsync();
        var saved = await base.Insert(model, clinicId, clinicUserId);
        // When the movement cannot be added, null is returned without a commit, so the inserted
        // payment is rolled back.
        if (await Move(saved, clinicId, clinicUserId) == null)
            return null;
        await transaction.CommitAsync();
        return saved;
    }

    public override async Task<CompanyMoneyTransactionViewModel> Edit(CompanyMoneyTransactionViewModel model, int clinicId, string clinicUserId)
    {
        if (!await Valid(model, clinicId))
            return null;
        await using var transaction = await db.Database.BeginTransactionAsync();
        var saved = await base.Edit(model, clinicId, clinicUserId);
        if (saved == null)
            return null;
        // The old movement is removed before the new one is added, so the amount, date, method,
        // branch and locker always follow the edited payment.
        await moneyHelper.Remove(MoneyTransactionTypeEnum.CompanyPayment, saved.CompanyMoneyTransactionId, clinicId);
        if (await Move(saved, clinicId, clinicUserId) == null)
            return null;
        await transaction.CommitAsync();
        return saved;
    }

    public override async Task<bool> Delete(int id, int clinicId, string clinicUserId)
    {
        if (!await base.Delete(id, clinicId, clinicUserId))
            return false;
        // The movement is removed only after the payment itself has been deleted.
        await moneyHelper.Remove(MoneyTransactionTypeEnum.CompanyPayment, id, clinicId);
        return true;
    }

    public Task<SearchResponseViewModel> Search(CompanyMoneyTransactionsSearchModel model, int clinicId, string clinicUserId)
    {
        // The end date is exclusive and falls on the next midnight, so the whole To day is
        // included.
        var to = model.To?.Date.AddDays(1);
        var query = Query(clinicId).Where(t => (model.CompanyId == null || t.CompanyId == model.CompanyId)
            && (model.From == null || t.Date >= model.From) && (to == null || t.Date < to));
        // Newest first. Payments with the same date are ordered by descending id, which keeps the
        // pages in a fixed order.
        return Page(query.OrderByDescending(t => t.Date).ThenByDescending(t => t.CompanyMoneyTransactionId), model);
    }

    public Task<List<CompanySummaryViewModel>> Statistics(CompanyMoneyTransactionsSearchModel model, int clinicId, string clinicUserId)
    {
        return statisticsHelper.Statistics(model, clinicId);
    }

    private async Task<bool> Valid(CompanyMoneyTransactionViewModel model, int clinicId)
    {
        // The amount must be above zero, so zero and negative amounts fail. The company must
        // belong to this clinic.
        return model.Amount > 0 && await db.Set<Company>().AnyAsync(c => c.CompanyId == model.CompanyId && c.ClinicId == clinicId);
    }

    private Task<ClinicMoneyTransaction> Move(CompanyMoneyTransactionViewModel model, int clinicId, string clinicUserId)
    {
        // Passes the payment's branch, locker, date and note through to the cash movement.
        return moneyHelper.Add(MoneyTransactionTypeEnum.CompanyPayment, model.CompanyMoneyTransactionId, model.Amount, model.PaymentMethod,
            model.ClinicBranchId, model.ClinicLockerId, model.Date, clinicId, clinicUserId, model.Note);
    }
}
