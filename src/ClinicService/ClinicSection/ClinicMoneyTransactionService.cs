/*
 * Searches and summarises a clinic's money transactions and derives profit-and-loss figures from
 * them. Filter builds the shared query from the search model. Summery loads those rows and groups
 * them in memory by a key the caller chooses, giving incoming, outgoing and net totals; the
 * summary methods differ only in that key. Lines tags each row as Revenue, Cost or Expenses, using
 * expense categories looked up by SourceId, and ProfitLoss sums the tags per period.
 */
using AutoMapper;
using ClinicModel.ClinicSection;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.ExpenseSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.ClinicSection;

public interface IClinicMoneyTransactionService : IBaseBusinessService<ClinicMoneyTransaction, ClinicMoneyTransactionViewModel>
{
    Task<SearchResponseViewModel> Search(ClinicMoneyTransactionSearchModel model, int clinicId, string clinicUserId);
    Task<List<MoneySummeryViewModel>> SummeryByLocker(ClinicMoneyTransactionSearchModel model, int clinicId, string clinicUserId);
    Task<List<MoneySummeryViewModel>> SummeryByType(ClinicMoneyTransactionSearchModel model, int clinicId, string clinicUserId);
    Task<List<MoneySummeryViewModel>> SummeryByDay(ClinicMoneyTransactionSearchModel model, int clinicId, string clinicUserId);
    Task<List<MoneySummeryViewModel>> SummeryByMonth(ClinicMoneyTransactionSearchModel model, int clinicId, string clinicUserId);
    Task<List<MoneySummeryViewModel>> SummeryByYear(ClinicMoneyTransactionSearchModel model, int clinicId, string clinicUserId);
    Task<List<MoneySummeryViewModel>> Statistics(ClinicMoneyTransactionSearchModel model, int clinicId, string clinicUserId);
    Task<List<MoneySummeryViewModel>> ExpenseSummeryByCategory(ClinicMoneyTransactionSearchModel model, int clinicId, string clinicUserId);
    Task<ProfitLossViewModel> ProfitLossNumbers(ClinicMoneyTransactionSearchModel model, int clinicId, string clinicUserId);
}

public class ClinicMoneyTransactionService(ClinicDbContext db, IMapper mapper)
    : BaseBusinessService<ClinicMoneyTransaction, ClinicMoneyTransactionViewModel>(db, mapper), IClinicMoneyTransactionService
{
    /// <summary>
    /// A null filter value makes its column compare with itself, so that filter drops out. DateTo
    /// covers its whole day: rows must fall before the following midnight, so every time on that
    /// date passes.
    /// </summary>
    private IQueryable<ClinicMoneyTransaction> Filter(ClinicMoneyTransactionSearchModel model, int clinicId) =>
        Query(clinicId).Where(t => t.ClinicBranchId == (model.ClinicBranchId ?? t.ClinicBranchId)
            && t.TransactionType == (model.TransactionType ?? t.TransactionType) && t.Date >= (model.DateFrom ?? t.Date)
            && (model.DateTo == null || t.Date < model.DateTo.Value.AddDays(1)));

    /// <summary>
    /// The key is a delegate rather than an expression, so grouping runs in memory. The whole
    /// filtered set is loaded first, with lockers included for the locker-name key.
    /// </summary>
    private async Task<List<MoneySummeryViewModel>> Summery(ClinicMoneyTransactionSearchModel model, int clinicId, Func<ClinicMoneyTransaction, object> key) =>
        (await Filter(model, clinicId).Include(t => t.ClinicLocker).ToListAsync()).GroupBy(key).OrderBy(g => g.Key)
            .Select(g => new MoneySummeryViewModel(g.Key, g.Sum(t => Math.Max(t.Amount, 0)), -g.Sum(t => Math.Min(t.Amount, 0)), g.Sum(t => t.Amount))).ToList();

    public Task<SearchResponseViewModel> Search(ClinicMoneyTransactionSearchModel model, int clinicId, string clinicUserId) =>
        Page(Filter(model, clinicId).OrderByDescending(t => t.Date), model);

    public Task<List<MoneySummeryViewModel>> SummeryByLocker(ClinicMoneyTransactionSearchModel model, int clinicId, string clinicUserId) =>
        Summery(model, clinicId, t => t.ClinicLocker.Name);

    public Task<List<MoneySummeryViewModel>> SummeryByType(ClinicMoneyTransactionSearchModel model, int clinicId, string clinicUserId) =>
        Summery(model, clinicId, t => t.TransactionType);

    public Task<List<MoneySummeryViewModel>> SummeryByDay(ClinicMoneyTransactionSearchModel model, int clinicId, string clinicUserId) =>
        Summery(model, clinicId, t => t.Date.ToString("yyyy-MM-dd"));

    public Task<List<MoneySummeryViewModel>> SummeryByMonth(ClinicMoneyTransactionSearchModel model, int clinicId, string clinicUserId) =>
        Summery(model, clinicId, t => t.Date.ToString("yyyy-MM"));

    public Task<List<MoneySummeryViewModel>> SummeryByYear(ClinicMoneyTransactionSearchModel model, int clinicId, string clinicUserId) =>
        Summery(model, clinicId, t => t.Date.Year);

    public Task<List<MoneySummeryViewModel>> Statistics(ClinicMoneyTransactionSearchModel model, int clinicId, string clinicUserId) =>
        Summery(model, clinicId, t => t.PaymentMethod);

    public async Task<List<MoneySummeryViewModel>> ExpenseSummeryByCategory(ClinicMoneyTransactionSearchModel model, int clinicId, string clinicUserId)
    {
        var categories = await Categories(clinicId);
        // Forces the filter to expense rows. The assignment also changes the caller's model
        // object.
        model.TransactionType = MoneyTransactionTypeEnum.Expense;
        // SourceId is looked up among the clinic's expenses. A missing one yields a null key, so
        // unmatched rows form one group.
        return await Summery(model, clinicId, t => categories.GetValueOrDefault(t.SourceId)?.Name);
    }

    /// <summary>
    /// A constant null period puts every line into one group. With no lines, the result is all
    /// zeros with a null period.
    /// </summary>
    public async Task<ProfitLossViewModel> ProfitLossNumbers(ClinicMoneyTransactionSearchModel model, int clinicId, string clinicUserId) =>
        (await ProfitLoss(model, clinicId, t => null)).FirstOrDefault() ?? new(null, 0, 0, 0, 0);

    /// <summary>
    /// Maps each of the clinic's expense ids to its category, loaded together with the expense.
    /// </summary>
    private Task<Dictionary<int?, ExpenseCategory>> Categories(int clinicId) =>
        db.Set<Expense>().Where(e => e.ClinicId == clinicId).Include(e => e.ExpenseCategory)
            .ToDictionaryAsync(e => (int?)e.ExpenseId, e => e.ExpenseCategory);

    /// <summary>
    /// Protected so that the report subclass can list the tagged rows behind a figure.
    /// </summary>
    protected async Task<List<(ClinicMoneyTransaction transaction, string figure)>> Lines(ClinicMoneyTransactionSearchModel model, int clinicId)
    {
        var categories = await Categories(clinicId);
        // Manual entries and locker transfers get null and are dropped by the Where, so they never
        // count. Doctor and staff payments are Cost. An expense is Cost when its category is
        // marked as an operating cost, and Expenses otherwise. Every other type counts as Revenue.
        return (await Filter(model, clinicId).ToListAsync()).Select(t => (t, t.TransactionType switch
        {
            MoneyTransactionTypeEnum.Manual or MoneyTransactionTypeEnum.ClinicMoneyTransfer => null,
            MoneyTransactionTypeEnum.DoctorPayment or MoneyTransactionTypeEnum.StaffPayment => "Cost",
            MoneyTransactionTypeEnum.Expense => categories.GetValueOrDefault(t.SourceId)?.IsOperatingCost == true ? "Cost" : "Expenses",
            _ => "Revenue"
        })).Where(l => l.Item2 != null).ToList();
    }

    /// <summary>
    /// Cost and Expenses are negated sums, so negative amounts show as positive figures, while
    /// profit is the raw sum. Revenue 500, a doctor payment of -200 and a non-operating expense of
    /// -100 give 500, 200, 100 and a profit of 200.
    /// </summary>
    protected async Task<List<ProfitLossViewModel>> ProfitLoss(ClinicMoneyTransactionSearchModel model, int clinicId, Func<ClinicMoneyTransaction, string> period) =>
        (await Lines(model, clinicId)).GroupBy(l => period(l.transaction)).OrderBy(g => g.Key).Select(g => new ProfitLossViewModel(g.Key,
            g.Sum(l => l.figure == "Revenue" ? l.transaction.Amount : 0), -g.Sum(l => l.figure == "Cost" ? l.transaction.Amount : 0),
            -g.Sum(l => l.figure == "Expenses" ? l.transaction.Amount : 0), g.Sum(l => l.transaction.Amount))).ToList();
}
