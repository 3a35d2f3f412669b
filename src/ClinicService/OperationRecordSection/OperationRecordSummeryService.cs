using ClinicModel.OperationRecordSection;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.ExpenseSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.PatientSection;
using HealthyPlusModel.PatientSection.PatientBundleSection;
using HealthyPlusModel.PatientSection.PatientPackageSection;
using Microsoft.EntityFrameworkCore;
using M = ClinicModel.OperationRecordSection.OperationRecordSummerySearchModel;
using V = ClinicModel.OperationRecordSection.OperationRecordSummeryViewModel;

namespace ClinicService.OperationRecordSection
{
    public interface IOperationRecordSummeryService
    {
        Task<V> PatientMoneyTransactionSummery(M m, int c, string u);
        Task<V> PatientMoneyPackageSummery(M m, int c, string u);
        Task<V> ReturnedPatientMoneyPackageSummery(M m, int c, string u);
        Task<V> ReturnedPatientBundleSummery(M m, int c, string u);
        Task<V> PatientBundlePaymentSummery(M m, int c, string u);
        Task<V> PatientBundleConsumingSummery(M m, int c, string u);
        Task<V> OperationRecordsWithNoPayment(M m, int c, string u);
        Task<V> ExpensesSummery(M m, int c, string u);
        Task<List<OperationRecordStatisticsViewModel>> Statistics(M m, int c, string u);
        Task<OperationRecordTotalViewModel> SimpleSummery(M m, int c, string u);
    }

    public class Row<T>
    {
        public T Item;
        public DateTime Date;
        public int Branch;
        public decimal Amount;
    }

    public class OperationRecordSummeryService(ClinicDbContext db, IOperationRecordStatisticsService statistics, IOperationRecordService records) : IOperationRecordSummeryService
    {
        private static async Task<V> Sum<T>(M m, IQueryable<Row<T>> rows)
        {
            var to = m.DateTo?.Date.AddDays(1);
            var list = await rows.Where(r => (m.ClinicBranchId == null || r.Branch == m.ClinicBranchId) && (m.DateFrom == null || r.Date >= m.DateFrom) && (to == null || r.Date < to)).ToListAsync();
            return new V { Total = list.Sum(r => r.Amount), Data = list.Select(r => r.Item) };
        }

        private IQueryable<Row<T>> Of<T, P>(int c) where T : class where P : class
        {
            var key = typeof(P).Name + "Id";
            return db.Set<T>().Where(x => EF.Property<int>(x, "ClinicId") == c).Join(db.Set<P>(), x => EF.Property<int>(x, key), p => EF.Property<int>(p, key),
                (x, p) => new Row<T> { Item = x, Date = EF.Property<DateTime>(x, "Date"), Branch = EF.Property<int>(p, "ClinicBranchId"), Amount = EF.Property<decimal>(x, "Amount") });
        }

        public Task<V> PatientMoneyTransactionSummery(M m, int c, string u) => Sum(m, db.Set<PatientMoneyTransaction>().Where(x => x.ClinicId == c)
            .Select(x => new Row<PatientMoneyTransaction> { Item = x, Date = x.Date, Branch = x.ClinicBranchId, Amount = x.TransactionType == MoneyTransactionTypeEnum.PatientRefund ? -x.Amount : x.Amount }));

        public Task<V> PatientMoneyPackageSummery(M m, int c, string u) => Sum(m, Of<PatientMoneyPackage, PatientMoneyPackage>(c));

        public Task<V> ReturnedPatientMoneyPackageSummery(M m, int c, string u) => Sum(m, Of<ReturnedPatientMoneyPackage, PatientMoneyPackage>(c));

        public Task<V> ReturnedPatientBundleSummery(M m, int c, string u) => Sum(m, Of<ReturnedPatientBundle, PatientBundle>(c));

        public Task<V> PatientBundlePaymentSummery(M m, int c, string u) => Sum(m, Of<PatientBundlePayment, PatientBundle>(c));

        public Task<V> PatientBundleConsumingSummery(M m, int c, string u) => Sum(m, db.Set<PatientBundleConsuming>()
            .Join(db.Set<OperationRecord>().Where(r => r.ClinicId == c), x => x.OperationRecordId, r => r.OperationRecordId,
            (x, r) => new Row<PatientBundleConsuming> { Item = x, Date = r.Date, Branch = r.ClinicBranchId, Amount = x.Amount }));

        public Task<V> OperationRecordsWithNoPayment(M m, int c, string u) => Sum(m, db.Set<OperationRecord>().Where(x => x.ClinicId == c && x.Paid == 0)
            .Select(x => new Row<OperationRecord> { Item = x, Date = x.Date, Branch = x.ClinicBranchId, Amount = x.Price - x.Discount }));

        public Task<V> ExpensesSummery(M m, int c, string u) => Sum(m, Of<Expense, Expense>(c));

        public Task<List<OperationRecordStatisticsViewModel>> Statistics(M m, int c, string u) => statistics.Search(m, c, u);

        public Task<OperationRecordTotalViewModel> SimpleSummery(M m, int c, string u) => records.SearchTotal(m, c, u);
    }
}
