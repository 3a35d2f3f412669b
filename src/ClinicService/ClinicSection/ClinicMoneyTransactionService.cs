using AutoMapper;
using ClinicModel.ClinicSection;
using ClinicService.ClinicSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.ExpenseSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.ClinicSection
{
    public interface IClinicMoneyTransactionService : IBaseBusinessService<ClinicMoneyTransaction, ClinicMoneyTransactionViewModel>
    {
        Task<SearchResponseViewModel> Search(ClinicMoneyTransactionSearchModel m, int c, string u);
        Task<List<MoneySummeryViewModel>> SummeryByLocker(ClinicMoneyTransactionSearchModel m, int c, string u);
        Task<List<MoneySummeryViewModel>> SummeryByType(ClinicMoneyTransactionSearchModel m, int c, string u);
        Task<List<MoneySummeryViewModel>> SummeryByDay(ClinicMoneyTransactionSearchModel m, int c, string u);
        Task<List<MoneySummeryViewModel>> SummeryByMonth(ClinicMoneyTransactionSearchModel m, int c, string u);
        Task<List<MoneySummeryViewModel>> SummeryByYear(ClinicMoneyTransactionSearchModel m, int c, string u);
        Task<List<MoneySummeryViewModel>> Statistics(ClinicMoneyTransactionSearchModel m, int c, string u);
        Task<List<MoneySummeryViewModel>> ExpenseSummeryByCategory(ClinicMoneyTransactionSearchModel m, int c, string u);
        Task<ProfitLossViewModel> ProfitLossNumbers(ClinicMoneyTransactionSearchModel m, int c, string u);
    }

    /// <summary>
    /// Summaries group one filtered set of movements (Out is a positive figure). Doctor and staff payments and
    /// operating-cost expenses are cost, other expenses are expenses, all else but manual movements and transfers is revenue.
    /// </summary>
    public class ClinicMoneyTransactionService(ClinicDbContext db, IMapper mapper, IBranchOperationBalanceHelper balance)
        : BaseBusinessService<ClinicMoneyTransaction, ClinicMoneyTransactionViewModel>(db, mapper), IClinicMoneyTransactionService
    {
        public override async Task<ClinicMoneyTransactionViewModel> Insert(ClinicMoneyTransactionViewModel m, int c, string u) => await Keep(await base.Insert(m, c, u), c);

        public override async Task<ClinicMoneyTransactionViewModel> Edit(ClinicMoneyTransactionViewModel m, int c, string u) => await Keep(await base.Edit(m, c, u), c);

        public override async Task<bool> Delete(int id, int c, string u) => await base.Delete(id, c, u) && await balance.Fix(c);

        private async Task<T> Keep<T>(T result, int c)
        {
            await balance.Fix(c);
            return result;
        }

        private IQueryable<ClinicMoneyTransaction> Filter(ClinicMoneyTransactionSearchModel m, int c)
        {
            var to = m.DateTo?.AddDays(1);
            return Query(c).Where(t => (m.ClinicBranchId == null || t.ClinicBranchId == m.ClinicBranchId) && (m.ClinicLockerId == null || t.ClinicLockerId == m.ClinicLockerId)
                && (m.TransactionType == null || t.TransactionType == m.TransactionType) && (m.PaymentMethod == null || t.PaymentMethod == m.PaymentMethod)
                && (m.DateFrom == null || t.Date >= m.DateFrom) && (to == null || t.Date < to));
        }

        private async Task<List<MoneySummeryViewModel>> Summery(ClinicMoneyTransactionSearchModel m, int c, Func<ClinicMoneyTransaction, object> key)
        {
            return (await Filter(m, c).Include(t => t.ClinicLocker).ToListAsync()).GroupBy(key).OrderBy(g => g.Key).Select(g => new MoneySummeryViewModel
            {
                Key = g.Key,
                In = g.Where(t => t.Amount > 0).Sum(t => t.Amount),
                Out = -g.Where(t => t.Amount < 0).Sum(t => t.Amount),
                Net = g.Sum(t => t.Amount)
            }).ToList();
        }

        public Task<SearchResponseViewModel> Search(ClinicMoneyTransactionSearchModel m, int c, string u) => Page(Filter(m, c).OrderByDescending(t => t.Date), m);

        public Task<List<MoneySummeryViewModel>> SummeryByLocker(ClinicMoneyTransactionSearchModel m, int c, string u) => Summery(m, c, t => t.ClinicLocker.Name);

        public Task<List<MoneySummeryViewModel>> SummeryByType(ClinicMoneyTransactionSearchModel m, int c, string u) => Summery(m, c, t => t.TransactionType);

        public Task<List<MoneySummeryViewModel>> SummeryByDay(ClinicMoneyTransactionSearchModel m, int c, string u) => Summery(m, c, t => t.Date.ToString("yyyy-MM-dd"));

        public Task<List<MoneySummeryViewModel>> SummeryByMonth(ClinicMoneyTransactionSearchModel m, int c, string u) => Summery(m, c, t => t.Date.ToString("yyyy-MM"));

        public Task<List<MoneySummeryViewModel>> SummeryByYear(ClinicMoneyTransactionSearchModel m, int c, string u) => Summery(m, c, t => t.Date.Year);

        public async Task<List<MoneySummeryViewModel>> Statistics(ClinicMoneyTransactionSearchModel m, int c, string u) =>
            [.. await Summery(m, c, t => "Total"), .. await Summery(m, c, t => t.PaymentMethod)];

        public async Task<List<MoneySummeryViewModel>> ExpenseSummeryByCategory(ClinicMoneyTransactionSearchModel m, int c, string u)
        {
            var categories = await Categories(c);
            m.TransactionType = MoneyTransactionTypeEnum.Expense;
            return await Summery(m, c, t => categories.GetValueOrDefault(t.SourceId)?.Name);
        }

        public async Task<ProfitLossViewModel> ProfitLossNumbers(ClinicMoneyTransactionSearchModel m, int c, string u) =>
            (await ProfitLoss(m, c, t => null)).FirstOrDefault() ?? new ProfitLossViewModel();

        private Task<Dictionary<int?, ExpenseCategory>> Categories(int c) =>
            db.Set<Expense>().Where(e => e.ClinicId == c).Include(e => e.ExpenseCategory).ToDictionaryAsync(e => (int?)e.ExpenseId, e => e.ExpenseCategory);

        protected async Task<List<(ClinicMoneyTransaction t, string figure)>> Lines(ClinicMoneyTransactionSearchModel m, int c)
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

        protected async Task<List<ProfitLossViewModel>> ProfitLoss(ClinicMoneyTransactionSearchModel m, int c, Func<ClinicMoneyTransaction, string> period)
        {
            return (await Lines(m, c)).GroupBy(l => period(l.t)).OrderBy(g => g.Key).Select(g => new ProfitLossViewModel
            {
                Period = g.Key,
                Revenue = g.Where(l => l.figure == "Revenue").Sum(l => l.t.Amount),
                Cost = -g.Where(l => l.figure == "Cost").Sum(l => l.t.Amount),
                Expenses = -g.Where(l => l.figure == "Expenses").Sum(l => l.t.Amount),
                Profit = g.Sum(l => l.t.Amount)
            }).ToList();
        }
    }
}
