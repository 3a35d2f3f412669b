using AutoMapper;
using ClinicModel.ClinicSection;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.ExpenseSection;
using Microsoft.EntityFrameworkCore;
using MoneySearch = ClinicModel.ClinicSection.ClinicMoneyTransactionSearchModel;
using Rows = System.Threading.Tasks.Task<System.Collections.Generic.List<ClinicModel.ClinicSection.MoneySummeryViewModel>>;

namespace ClinicService.ClinicSection;

public interface IClinicMoneyTransactionService : IBaseBusinessService<ClinicMoneyTransaction, ClinicMoneyTransactionViewModel>
{
    Task<SearchResponseViewModel> Search(MoneySearch m, int c, string u);
    Rows SummeryByLocker(MoneySearch m, int c, string u);
    Rows SummeryByType(MoneySearch m, int c, string u);
    Rows SummeryByDay(MoneySearch m, int c, string u);
    Rows SummeryByMonth(MoneySearch m, int c, string u);
    Rows SummeryByYear(MoneySearch m, int c, string u);
    Rows Statistics(MoneySearch m, int c, string u);
    Rows ExpenseSummeryByCategory(MoneySearch m, int c, string u);
    Task<ProfitLossViewModel> ProfitLossNumbers(MoneySearch m, int c, string u);
}

/// <summary>Doctor and staff payments and operating-cost expenses are cost; manual movements and transfers are no profit or loss.</summary>
public class ClinicMoneyTransactionService(ClinicDbContext db, IMapper mapper)
    : BaseBusinessService<ClinicMoneyTransaction, ClinicMoneyTransactionViewModel>(db, mapper), IClinicMoneyTransactionService
{
    private IQueryable<ClinicMoneyTransaction> Filter(MoneySearch m, int c) =>
        Query(c).Where(t => t.ClinicBranchId == (m.ClinicBranchId ?? t.ClinicBranchId) && t.ClinicLockerId == (m.ClinicLockerId ?? t.ClinicLockerId)
            && t.TransactionType == (m.TransactionType ?? t.TransactionType) && t.PaymentMethod == (m.PaymentMethod ?? t.PaymentMethod)
            && t.Date >= (m.DateFrom ?? t.Date) && (m.DateTo == null || t.Date < m.DateTo.Value.AddDays(1)));

    private async Rows Summery(MoneySearch m, int c, Func<ClinicMoneyTransaction, object> key) =>
        (await Filter(m, c).Include(t => t.ClinicLocker).ToListAsync()).GroupBy(key).OrderBy(g => g.Key)
            .Select(g => new MoneySummeryViewModel(g.Key, g.Where(t => t.Amount > 0).Sum(t => t.Amount), -g.Where(t => t.Amount < 0).Sum(t => t.Amount), g.Sum(t => t.Amount))).ToList();

    public Task<SearchResponseViewModel> Search(MoneySearch m, int c, string u) => Page(Filter(m, c).OrderByDescending(t => t.Date), m);

    public Rows SummeryByLocker(MoneySearch m, int c, string u) => Summery(m, c, t => t.ClinicLocker.Name);

    public Rows SummeryByType(MoneySearch m, int c, string u) => Summery(m, c, t => t.TransactionType);

    public Rows SummeryByDay(MoneySearch m, int c, string u) => Summery(m, c, t => t.Date.ToString("yyyy-MM-dd"));

    public Rows SummeryByMonth(MoneySearch m, int c, string u) => Summery(m, c, t => t.Date.ToString("yyyy-MM"));

    public Rows SummeryByYear(MoneySearch m, int c, string u) => Summery(m, c, t => t.Date.Year);

    public async Rows Statistics(MoneySearch m, int c, string u) => [.. await Summery(m, c, t => "Total"), .. await Summery(m, c, t => t.PaymentMethod)];

    public async Rows ExpenseSummeryByCategory(MoneySearch m, int c, string u)
    {
        var categories = await Categories(c);
        m.TransactionType = MoneyTransactionTypeEnum.Expense;
        return await Summery(m, c, t => categories.GetValueOrDefault(t.SourceId)?.Name);
    }

    public async Task<ProfitLossViewModel> ProfitLossNumbers(MoneySearch m, int c, string u) => (await ProfitLoss(m, c, t => null)).FirstOrDefault() ?? new(null, 0, 0, 0, 0);

    private Task<Dictionary<int?, ExpenseCategory>> Categories(int c) =>
        db.Set<Expense>().Where(e => e.ClinicId == c).Include(e => e.ExpenseCategory).ToDictionaryAsync(e => (int?)e.ExpenseId, e => e.ExpenseCategory);

    protected async Task<List<(ClinicMoneyTransaction t, string figure)>> Lines(MoneySearch m, int c)
    {
        var categories = await Categories(c);
        return (await Filter(m, c).ToListAsync()).Select(t => (t, t.TransactionType switch
        {
            MoneyTransactionTypeEnum.Manual or MoneyTransactionTypeEnum.ClinicMoneyTransfer => null,
            MoneyTransactionTypeEnum.DoctorPayment or MoneyTransactionTypeEnum.StaffPayment => "Cost",
            MoneyTransactionTypeEnum.Expense => categories.GetValueOrDefault(t.SourceId)?.IsOperatingCost == true ? "Cost" : "Expenses",
            _ => "Revenue"
        })).Where(l => l.Item2 != null).ToList();
    }

    protected async Task<List<ProfitLossViewModel>> ProfitLoss(MoneySearch m, int c, Func<ClinicMoneyTransaction, string> period) =>
        (await Lines(m, c)).GroupBy(l => period(l.t)).OrderBy(g => g.Key).Select(g => new ProfitLossViewModel(g.Key, Sum(g, "Revenue"), -Sum(g, "Cost"), -Sum(g, "Expenses"), g.Sum(l => l.t.Amount))).ToList();

    private static decimal Sum(IEnumerable<(ClinicMoneyTransaction t, string figure)> lines, string figure) => lines.Where(l => l.figure == figure).Sum(l => l.t.Amount);
}
