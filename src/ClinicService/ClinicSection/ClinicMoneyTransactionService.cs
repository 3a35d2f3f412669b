using AutoMapper;
using ClinicModel.ClinicSection;
using HealthyPlusCore;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.ExpenseSection;
using Microsoft.EntityFrameworkCore;
using MT = HealthyPlusCore.Enums.MoneyTransactionTypeEnum;
using S = ClinicModel.ClinicSection.ClinicMoneyTransactionSearchModel;
using Rows = System.Threading.Tasks.Task<System.Collections.Generic.List<ClinicModel.ClinicSection.MoneySummeryViewModel>>;

namespace ClinicService.ClinicSection;

public interface IClinicMoneyTransactionService : IBaseBusinessService<ClinicMoneyTransaction, ClinicMoneyTransactionViewModel>
{
    Task<SearchResponseViewModel> Search(S m, int c, string u);
    Rows SummeryByLocker(S m, int c, string u);
    Rows SummeryByType(S m, int c, string u);
    Rows SummeryByDay(S m, int c, string u);
    Rows SummeryByMonth(S m, int c, string u);
    Rows SummeryByYear(S m, int c, string u);
    Rows Statistics(S m, int c, string u);
    Rows ExpenseSummeryByCategory(S m, int c, string u);
    Task<ProfitLossViewModel> ProfitLossNumbers(S m, int c, string u);
}

public class ClinicMoneyTransactionService(ClinicDbContext db, IMapper mapper)
    : BaseBusinessService<ClinicMoneyTransaction, ClinicMoneyTransactionViewModel>(db, mapper), IClinicMoneyTransactionService
{
    private IQueryable<ClinicMoneyTransaction> Filter(S m, int c) =>
        Query(c).Where(t => t.ClinicBranchId == (m.ClinicBranchId ?? t.ClinicBranchId) && t.TransactionType == (m.TransactionType ?? t.TransactionType) && t.Date >= (m.DateFrom ?? t.Date) && (m.DateTo == null || t.Date < m.DateTo.Value.AddDays(1)));

    private async Rows Summery(S m, int c, Func<ClinicMoneyTransaction, object> key) =>
        (await Filter(m, c).Include(t => t.ClinicLocker).ToListAsync()).GroupBy(key).OrderBy(g => g.Key)
            .Select(g => new MoneySummeryViewModel(g.Key, g.Sum(t => Math.Max(t.Amount, 0)), -g.Sum(t => Math.Min(t.Amount, 0)), g.Sum(t => t.Amount))).ToList();

    public Task<SearchResponseViewModel> Search(S m, int c, string u) => Page(Filter(m, c).OrderByDescending(t => t.Date), m);

    public Rows SummeryByLocker(S m, int c, string u) => Summery(m, c, t => t.ClinicLocker.Name);

    public Rows SummeryByType(S m, int c, string u) => Summery(m, c, t => t.TransactionType);

    public Rows SummeryByDay(S m, int c, string u) => Summery(m, c, t => t.Date.ToString("yyyy-MM-dd"));

    public Rows SummeryByMonth(S m, int c, string u) => Summery(m, c, t => t.Date.ToString("yyyy-MM"));

    public Rows SummeryByYear(S m, int c, string u) => Summery(m, c, t => t.Date.Year);

    public Rows Statistics(S m, int c, string u) => Summery(m, c, t => t.PaymentMethod);

    public async Rows ExpenseSummeryByCategory(S m, int c, string u)
    {
        var categories = await Categories(c);
        m.TransactionType = MT.Expense;
        return await Summery(m, c, t => categories.GetValueOrDefault(t.SourceId)?.Name);
    }

    public async Task<ProfitLossViewModel> ProfitLossNumbers(S m, int c, string u) => (await ProfitLoss(m, c, t => null)).FirstOrDefault() ?? new(null, 0, 0, 0, 0);

    private Task<Dictionary<int?, ExpenseCategory>> Categories(int c) =>
        db.Set<Expense>().Where(e => e.ClinicId == c).Include(e => e.ExpenseCategory).ToDictionaryAsync(e => (int?)e.ExpenseId, e => e.ExpenseCategory);

    protected async Task<List<(ClinicMoneyTransaction t, string figure)>> Lines(S m, int c)
    {
        var categories = await Categories(c);
        return (await Filter(m, c).ToListAsync()).Select(t => (t, t.TransactionType switch
        {
            MT.Manual or MT.ClinicMoneyTransfer => null,
            MT.DoctorPayment or MT.StaffPayment => "Cost",
            MT.Expense => categories.GetValueOrDefault(t.SourceId)?.IsOperatingCost == true ? "Cost" : "Expenses",
            _ => "Revenue"
        })).Where(l => l.Item2 != null).ToList();
    }

    protected async Task<List<ProfitLossViewModel>> ProfitLoss(S m, int c, Func<ClinicMoneyTransaction, string> period) =>
        (await Lines(m, c)).GroupBy(l => period(l.t)).OrderBy(g => g.Key).Select(g => new ProfitLossViewModel(g.Key, g.Sum(l => l.figure == "Revenue" ? l.t.Amount : 0),
            -g.Sum(l => l.figure == "Cost" ? l.t.Amount : 0), -g.Sum(l => l.figure == "Expenses" ? l.t.Amount : 0), g.Sum(l => l.t.Amount))).ToList();
}
