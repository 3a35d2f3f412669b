using ClinicModel.OperationRecordSection;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.ExpenseSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.PatientSection;
using HealthyPlusModel.PatientSection.PatientBundleSection;
using HealthyPlusModel.PatientSection.PatientPackageSection;
using HealthyPlusModel.StockTransactionSection.Sales;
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
        Task<Dictionary<string, decimal>> SimpleSummery(M m, int c, string u);
    }

    public class Row<T>
    {
        public T Item { get; set; }
        public DateTime Date { get; set; }
        public int Branch { get; set; }
        public decimal Amount { get; set; }
    }

    /// <summary>Each summary is the rows of one source within the dates and branch of the filter, with their total.</summary>
    public class OperationRecordSummeryService(ClinicDbContext db, IOperationRecordStatisticsService statistics) : IOperationRecordSummeryService
    {
        private static async Task<V> Sum<T>(M m, IQueryable<Row<T>> rows)
        {
            var to = m.DateTo?.Date.AddDays(1);
            var list = await rows.Where(r => (m.ClinicBranchId == null || r.Branch == m.ClinicBranchId) && (m.DateFrom == null || r.Date >= m.DateFrom) && (to == null || r.Date < to))
                .OrderBy(r => r.Date).ToListAsync();
            return new V { Total = list.Sum(r => r.Amount), Data = list.Select(r => r.Item) };
        }

        public Task<V> PatientMoneyTransactionSummery(M m, int c, string u) => Sum(m, db.Set<PatientMoneyTransaction>().Where(x => x.ClinicId == c).Select(x => new Row<PatientMoneyTransaction>
            { Item = x, Date = x.Date, Branch = x.ClinicBranchId, Amount = x.TransactionType == MoneyTransactionTypeEnum.PatientRefund ? -x.Amount : x.Amount }));

        public Task<V> PatientMoneyPackageSummery(M m, int c, string u) => Sum(m, db.Set<PatientMoneyPackage>().Where(x => x.ClinicId == c).Select(x => new Row<PatientMoneyPackage>
            { Item = x, Date = x.Date, Branch = x.ClinicBranchId, Amount = x.Amount }));

        public Task<V> ReturnedPatientMoneyPackageSummery(M m, int c, string u) => Sum(m, db.Set<ReturnedPatientMoneyPackage>().Where(x => x.ClinicId == c)
            .Join(db.Set<PatientMoneyPackage>(), x => x.PatientMoneyPackageId, p => p.PatientMoneyPackageId, (x, p) => new Row<ReturnedPatientMoneyPackage>
            { Item = x, Date = x.Date, Branch = p.ClinicBranchId, Amount = x.Amount }));

        public Task<V> ReturnedPatientBundleSummery(M m, int c, string u) => Sum(m, db.Set<ReturnedPatientBundle>().Where(x => x.ClinicId == c)
            .Join(db.Set<PatientBundle>(), x => x.PatientBundleId, p => p.PatientBundleId, (x, p) => new Row<ReturnedPatientBundle>
            { Item = x, Date = x.Date, Branch = p.ClinicBranchId, Amount = x.Amount }));

        public Task<V> PatientBundlePaymentSummery(M m, int c, string u) => Sum(m, db.Set<PatientBundlePayment>().Where(x => x.ClinicId == c)
            .Join(db.Set<PatientBundle>(), x => x.PatientBundleId, p => p.PatientBundleId, (x, p) => new Row<PatientBundlePayment>
            { Item = x, Date = x.Date, Branch = p.ClinicBranchId, Amount = x.Amount }));

        public Task<V> PatientBundleConsumingSummery(M m, int c, string u) => Sum(m, db.Set<PatientBundleConsuming>()
            .Join(db.Set<OperationRecord>().Where(r => r.ClinicId == c), x => x.OperationRecordId, r => r.OperationRecordId, (x, r) => new Row<PatientBundleConsuming>
            { Item = x, Date = r.Date, Branch = r.ClinicBranchId, Amount = x.Amount })
            .Concat(db.Set<PatientBundleConsuming>().Join(db.Set<SalesBill>().Where(b => b.ClinicId == c), x => x.SalesBillId, b => b.SalesBillId, (x, b) => new Row<PatientBundleConsuming>
            { Item = x, Date = b.Date, Branch = b.ClinicBranchId, Amount = x.Amount })));

        public Task<V> OperationRecordsWithNoPayment(M m, int c, string u) => Sum(m, db.Set<OperationRecord>().Where(x => x.ClinicId == c && x.Paid == 0 && x.Price > x.Discount)
            .Select(x => new Row<OperationRecord> { Item = x, Date = x.Date, Branch = x.ClinicBranchId, Amount = x.Price - x.Discount }));

        public Task<V> ExpensesSummery(M m, int c, string u) => Sum(m, db.Set<Expense>().Where(x => x.ClinicId == c).Select(x => new Row<Expense>
            { Item = x, Date = x.Date, Branch = x.ClinicBranchId, Amount = x.Amount }));

        public Task<List<OperationRecordStatisticsViewModel>> Statistics(M m, int c, string u) => statistics.Search(m, c, u);

        public async Task<Dictionary<string, decimal>> SimpleSummery(M m, int c, string u) => new()
        {
            ["PatientMoneyTransaction"] = (await PatientMoneyTransactionSummery(m, c, u)).Total,
            ["PatientMoneyPackage"] = (await PatientMoneyPackageSummery(m, c, u)).Total,
            ["ReturnedPatientMoneyPackage"] = (await ReturnedPatientMoneyPackageSummery(m, c, u)).Total,
            ["ReturnedPatientBundle"] = (await ReturnedPatientBundleSummery(m, c, u)).Total,
            ["PatientBundlePayment"] = (await PatientBundlePaymentSummery(m, c, u)).Total,
            ["PatientBundleConsuming"] = (await PatientBundleConsumingSummery(m, c, u)).Total,
            ["OperationRecordsWithNoPayment"] = (await OperationRecordsWithNoPayment(m, c, u)).Total,
            ["Expenses"] = (await ExpensesSummery(m, c, u)).Total
        };
    }
}
