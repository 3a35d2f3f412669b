/*
 * Gives one-line money summaries for a clinic over an optional branch and date range. Each method
 * turns its source into Row values holding the item, its date, its branch and its signed amount.
 * The shared Sum method then filters them, totals the amounts and returns the items. Sources whose
 * names follow the same pattern go through RowsOf, which reads those fields by property name.
 * Statistics and SimpleSummery instead hand the same model to the statistics and record services.
 */
using ClinicModel.OperationRecordSection;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.ExpenseSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.PatientSection;
using HealthyPlusModel.PatientSection.PatientBundleSection;
using HealthyPlusModel.PatientSection.PatientPackageSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.OperationRecordSection
{
    public interface IOperationRecordSummeryService
    {
        Task<OperationRecordSummeryViewModel> PatientMoneyTransactionSummery(OperationRecordSummerySearchModel model, int clinicId, string clinicUserId);
        Task<OperationRecordSummeryViewModel> PatientMoneyPackageSummery(OperationRecordSummerySearchModel model, int clinicId, string clinicUserId);
        Task<OperationRecordSummeryViewModel> ReturnedPatientMoneyPackageSummery(OperationRecordSummerySearchModel model, int clinicId, string clinicUserId);
        Task<OperationRecordSummeryViewModel> ReturnedPatientBundleSummery(OperationRecordSummerySearchModel model, int clinicId, string clinicUserId);
        Task<OperationRecordSummeryViewModel> PatientBundlePaymentSummery(OperationRecordSummerySearchModel model, int clinicId, string clinicUserId);
        Task<OperationRecordSummeryViewModel> PatientBundleConsumingSummery(OperationRecordSummerySearchModel model, int clinicId, string clinicUserId);
        Task<OperationRecordSummeryViewModel> OperationRecordsWithNoPayment(OperationRecordSummerySearchModel model, int clinicId, string clinicUserId);
        Task<OperationRecordSummeryViewModel> ExpensesSummery(OperationRecordSummerySearchModel model, int clinicId, string clinicUserId);
        Task<List<OperationRecordStatisticsViewModel>> Statistics(OperationRecordSummerySearchModel model, int clinicId, string clinicUserId);
        Task<OperationRecordTotalViewModel> SimpleSummery(OperationRecordSummerySearchModel model, int clinicId, string clinicUserId);
    }

    /// <summary>
    /// The common shape that lets Sum filter and total different entity types the same way. Amount
    /// is what Sum adds up, so a negative Amount lowers the total.
    /// </summary>
    public class Row<T>
    {
        public T Item;
        public DateTime Date;
        public int Branch;
        public decimal Amount;
    }

    public class OperationRecordSummeryService(ClinicDbContext db, IOperationRecordStatisticsService statistics, IOperationRecordService records) : IOperationRecordSummeryService
    {
        /// <summary>
        /// DateTo covers its whole day, as in the search helper. Rows are loaded before summing, so
        /// Total is the sum of exactly the returned items, and 0 when none match.
        /// </summary>
        private static async Task<OperationRecordSummeryViewModel> Sum<T>(OperationRecordSummerySearchModel model, IQueryable<Row<T>> rows)
        {
            var to = model.DateTo?.Date.AddDays(1);
            var list = await rows.Where(r => (model.ClinicBranchId == null || r.Branch == model.ClinicBranchId)
                && (model.DateFrom == null || r.Date >= model.DateFrom) && (to == null || r.Date < to)).ToListAsync();
            return new OperationRecordSummeryViewModel { Total = list.Sum(r => r.Amount), Data = list.Select(r => r.Item) };
        }

        /// <summary>
        /// The entity and its parent are joined on the property named after the parent type plus
        /// "Id". Date and Amount come from the entity, and ClinicBranchId from the parent. When
        /// both types are the same, the type is joined to itself just to reach its own branch.
        /// Every type used here must have properties with these exact names, and the clinic filter
        /// is applied to the entity.
        /// </summary>
        private IQueryable<Row<TEntity>> RowsOf<TEntity, TParent>(int clinicId) where TEntity : class where TParent : class
        {
            var key = typeof(TParent).Name + "Id";
            return db.Set<TEntity>().Where(x => EF.Property<int>(x, "ClinicId") == clinicId)
                .Join(db.Set<TParent>(), x => EF.Property<int>(x, key), p => EF.Property<int>(p, key), (x, p) => new Row<TEntity>
                {
                    Item = x, Date = EF.Property<DateTime>(x, "Date"), Branch = EF.Property<int>(p, "ClinicBranchId"), Amount = EF.Property<decimal>(x, "Amount")
                });
        }

        public Task<OperationRecordSummeryViewModel> PatientMoneyTransactionSummery(OperationRecordSummerySearchModel model, int clinicId, string clinicUserId) =>
            Sum(model, db.Set<PatientMoneyTransaction>().Where(x => x.ClinicId == clinicId).Select(x => new Row<PatientMoneyTransaction>
            {
                Item = x, Date = x.Date, Branch = x.ClinicBranchId, Amount = x.TransactionType == MoneyTransactionTypeEnum.PatientRefund ? -x.Amount : x.Amount
            }));

        public Task<OperationRecordSummeryViewModel> PatientMoneyPackageSummery(OperationRecordSummerySearchModel model, int clinicId, string clinicUserId) =>
            Sum(model, RowsOf<PatientMoneyPackage, PatientMoneyPackage>(clinicId));

        public Task<OperationRecordSummeryViewModel> ReturnedPatientMoneyPackageSummery(OperationRecordSummerySearchModel model, int clinicId, string clinicUserId) =>
            Sum(model, RowsOf<ReturnedPatientMoneyPackage, PatientMoneyPackage>(clinicId));

        public Task<OperationRecordSummeryViewModel> ReturnedPatientBundleSummery(OperationRecordSummerySearchModel model, int clinicId, string clinicUserId) =>
            Sum(model, RowsOf<ReturnedPatientBundle, PatientBundle>(clinicId));

        public Task<OperationRecordSummeryViewModel> PatientBundlePaymentSummery(OperationRecordSummerySearchModel model, int clinicId, string clinicUserId) =>
            Sum(model, RowsOf<PatientBundlePayment, PatientBundle>(clinicId));

        public Task<OperationRecordSummeryViewModel> PatientBundleConsumingSummery(OperationRecordSummerySearchModel model, int clinicId, string clinicUserId) =>
            Sum(model, db.Set<PatientBundleConsuming>()
                .Join(db.Set<OperationRecord>().Where(r => r.ClinicId == clinicId), x => x.OperationRecordId, r => r.OperationRecordId,
                    (x, r) => new Row<PatientBundleConsuming> { Item = x, Date = r.Date, Branch = r.ClinicBranchId, Amount = x.Amount }));

        public Task<OperationRecordSummeryViewModel> OperationRecordsWithNoPayment(OperationRecordSummerySearchModel model, int clinicId, string clinicUserId) =>
            Sum(model, db.Set<OperationRecord>().Where(x => x.ClinicId == clinicId && x.Paid == 0)
                .Select(x => new Row<OperationRecord> { Item = x, Date = x.Date, Branch = x.ClinicBranchId, Amount = x.Price - x.Discount }));

        public Task<OperationRecordSummeryViewModel> ExpensesSummery(OperationRecordSummerySearchModel model, int clinicId, string clinicUserId) =>
            Sum(model, RowsOf<Expense, Expense>(clinicId));

        public Task<List<OperationRecordStatisticsViewModel>> Statistics(OperationRecordSummerySearchModel model, int clinicId, string clinicUserId) =>
            statistics.Search(model, clinicId, clinicUserId);

        public Task<OperationRecordTotalViewModel> SimpleSummery(OperationRecordSummerySearchModel model, int clinicId, string clinicUserId) =>
            records.SearchTotal(model, clinicId, clinicUserId);
    }
}
