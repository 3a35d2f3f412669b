/*
 * Reports on stock. ActualStockDrug lists the current balance per stock and drug unit, valued at
 * the unit's price. StocksBalance groups that same list per stock. StockTransactionLog lists
 * movements with running balances. The export methods write these lists as spreadsheets with
 * Arabic or English headers, and a null filter is always skipped.
 */
using ClinicModel.StockTransactionSection;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusModel;
using HealthyPlusModel.StockTransactionSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.StockTransactionSection
{
    public interface IStockTransactionReportService
    {
        Task<List<StockDrugViewModel>> ActualStockDrug(StockTransactionReportSearchModel model, int clinicId, string clinicUserId);
        Task<string> ExportActualStockDrug(StockTransactionReportSearchModel model, int clinicId, string clinicUserId, string language);
        Task<List<StockDrugViewModel>> StocksBalance(StockTransactionReportSearchModel model, int clinicId, string clinicUserId);
        Task<List<StockTransactionLogViewModel>> StockTransactionLog(StockTransactionReportSearchModel model, int clinicId, string clinicUserId);
        Task<string> ExportStockTransactionLog(StockTransactionReportSearchModel model, int clinicId, string clinicUserId, string language);
    }

    public class StockTransactionReportService(ClinicDbContext db, IFileHelper fileHelper) : IStockTransactionReportService
    {
        /// <summary>
        /// Value is quantity × the unit's Price: 12 units at 2.5 give 30. Rows are ordered by stock
        /// name, then drug name, then unit id.
        /// </summary>
        public Task<List<StockDrugViewModel>> ActualStockDrug(StockTransactionReportSearchModel model, int clinicId, string clinicUserId) =>
            db.Set<StockBalance>().Where(b => b.ClinicId == clinicId && (model.ClinicStockId == null || b.ClinicStockId == model.ClinicStockId) && (model.ClinicBranchId == null || b.ClinicStock.ClinicBranchId == model.ClinicBranchId)
                    && (model.DrugId == null || b.DrugUnit.DrugId == model.DrugId) && (model.DrugUnitId == null || b.DrugUnitId == model.DrugUnitId))
                .OrderBy(b => b.ClinicStock.Name).ThenBy(b => b.DrugUnit.Drug.Name).ThenBy(b => b.DrugUnitId)
                .Select(b => new StockDrugViewModel
                {
                    ClinicStockId = b.ClinicStockId, ClinicStockName = b.ClinicStock.Name, DrugName = b.DrugUnit.Drug.Name, DrugUnitId = b.DrugUnitId, UnitName = b.DrugUnit.Unit.Name,
                    Quantity = b.Quantity, Value = b.Quantity * b.DrugUnit.Price
                }).ToListAsync();

        /// <summary>
        /// Groups the detailed list in memory and drops the drug columns: a stock holding values of
        /// 30 and 20 reports 50.
        /// </summary>
        public async Task<List<StockDrugViewModel>> StocksBalance(StockTransactionReportSearchModel model, int clinicId, string clinicUserId) =>
            (await ActualStockDrug(model, clinicId, clinicUserId)).GroupBy(r => (r.ClinicStockId, r.ClinicStockName))
                .Select(g => new StockDrugViewModel { ClinicStockId = g.Key.ClinicStockId, ClinicStockName = g.Key.ClinicStockName, Quantity = g.Sum(r => r.Quantity), Value = g.Sum(r => r.Value) }).ToList();

        /// <summary>The running balance of each stock and drug unit also counts the movements before DateFrom.</summary>
        public async Task<List<StockTransactionLogViewModel>> StockTransactionLog(StockTransactionReportSearchModel model, int clinicId, string clinicUserId)
        {
            // DateFrom is left out of this query so that earlier movements still feed the running
            // balance. Ordering by date, then id, fixes the order of same-day moves.
            var moves = await db.Set<StockTransaction>()
                .Where(t => t.ClinicId == clinicId && (model.ClinicStockId == null || t.ClinicStockId == model.ClinicStockId)
                    && (model.ClinicBranchId == null || t.ClinicStock.ClinicBranchId == model.ClinicBranchId)
                    && (model.DrugId == null || t.DrugUnit.DrugId == model.DrugId) && (model.DrugUnitId == null || t.DrugUnitId == model.DrugUnitId)
                    && (model.DateTo == null || t.Date <= model.DateTo))
                .OrderBy(t => t.Date).ThenBy(t => t.StockTransactionId)
                .Select(t => new StockTransactionLogViewModel
                {
                    TransactionType = t.TransactionType, SourceId = t.SourceId, Date = t.Date, ClinicStockId = t.ClinicStockId, ClinicStockName = t.ClinicStock.Name,
                    DrugName = t.DrugUnit.Drug.Name, DrugUnitId = t.DrugUnitId, UnitName = t.DrugUnit.Unit.Name, Quantity = t.Quantity
                }).ToListAsync();
            // Keeps one running total per stock and drug unit: moves of +10 then -3 show balances
            // of 10 and 7.
            var balances = new Dictionary<(int, int), decimal>();
            foreach (var move in moves)
                move.Balance = balances[(move.ClinicStockId, move.DrugUnitId)] = balances.GetValueOrDefault((move.ClinicStockId, move.DrugUnitId)) + move.Quantity;
            // DateFrom is applied only now, so the first row shown already carries everything
            // before it.
            return moves.Where(m => model.DateFrom == null || m.Date >= model.DateFrom).ToList();
        }

        public async Task<string> ExportActualStockDrug(StockTransactionReportSearchModel model, int clinicId, string clinicUserId, string language)
        {
            // The header order matches the row arrays built on the next line.
            var headers = language == "ar" ? new[] { "المخزن", "الصنف", "الوحدة", "الكمية", "القيمة" } : new[] { "Stock", "Drug", "Unit", "Quantity", "Value" };
            var rows = (await ActualStockDrug(model, clinicId, clinicUserId)).Select(r => new object[] { r.ClinicStockName, r.DrugName, r.UnitName, r.Quantity, r.Value });
            return await fileHelper.WriteReport("ActualStockDrug.xls", headers, rows);
        }

        public async Task<string> ExportStockTransactionLog(StockTransactionReportSearchModel model, int clinicId, string clinicUserId, string language)
        {
            var headers = language == "ar"
                ? new[] { "التاريخ", "الحركة", "رقم المستند", "المخزن", "الصنف", "الوحدة", "الكمية", "الرصيد" }
                : new[] { "Date", "Movement", "Document", "Stock", "Drug", "Unit", "Quantity", "Balance" };
            // Reuses the log, so the exported balances also include movements before DateFrom.
            var rows = (await StockTransactionLog(model, clinicId, clinicUserId))
                .Select(r => new object[] { r.Date.ToString("yyyy-MM-dd"), r.TransactionType, r.SourceId, r.ClinicStockName, r.DrugName, r.UnitName, r.Quantity, r.Balance });
            return await fileHelper.WriteReport("StockTransactionLog.xls", headers, rows);
        }
    }
}
