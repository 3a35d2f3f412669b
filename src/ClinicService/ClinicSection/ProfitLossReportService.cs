/*
 * Builds the monthly profit-and-loss report by inheriting Lines and ProfitLoss from the
 * transaction service. It adds a drill-down into the rows behind one figure, lists the clinic's
 * expense categories, and writes the report to a spreadsheet through the file helper.
 */
using AutoMapper;
using ClinicModel.ClinicSection;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.ExpenseSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.ClinicSection;

public interface IProfitLossReportService
{
    Task<List<ProfitLossViewModel>> Report(ProfitLossReportSearchModel model, int clinicId, string clinicUserId);
    Task<List<ClinicMoneyTransaction>> Detail(ProfitLossReportSearchModel model, int clinicId, string clinicUserId);
    Task<List<ExpenseCategory>> GetExpenseCategorySettings(int clinicId);
    Task<string> ExportExcel(ProfitLossReportSearchModel model, int clinicId, string clinicUserId, string language);
}

public class ProfitLossReportService(ClinicDbContext db, IMapper mapper, IFileHelper fileHelper) : ClinicMoneyTransactionService(db, mapper), IProfitLossReportService
{
    /// <summary>
    /// Periods are year-month strings, which sort in time order as text.
    /// </summary>
    public Task<List<ProfitLossViewModel>> Report(ProfitLossReportSearchModel model, int clinicId, string clinicUserId) =>
        ProfitLoss(model, clinicId, t => t.Date.ToString("yyyy-MM"));

    /// <summary>
    /// Figure must exactly equal Revenue, Cost or Expenses; any other value matches nothing.
    /// Amounts keep their stored sign, unlike the report's negated Cost and Expenses.
    /// </summary>
    public async Task<List<ClinicMoneyTransaction>> Detail(ProfitLossReportSearchModel model, int clinicId, string clinicUserId) =>
        (await Lines(model, clinicId)).Where(l => l.figure == model.Figure).Select(l => l.transaction).ToList();

    public Task<List<ExpenseCategory>> GetExpenseCategorySettings(int clinicId) =>
        db.Set<ExpenseCategory>().Where(e => e.ClinicId == clinicId).ToListAsync();

    /// <summary>
    /// Headers are Arabic when language is "ar" and English otherwise. Each row follows the same
    /// five-column order as the headers.
    /// </summary>
    public async Task<string> ExportExcel(ProfitLossReportSearchModel model, int clinicId, string clinicUserId, string language) =>
        await fileHelper.WriteReport("ProfitLoss.xls", language == "ar" ? ["الفترة", "الإيرادات", "التكلفة", "المصروفات", "الربح"] : ["Period", "Revenue", "Cost", "Expenses", "Profit"],
            (await Report(model, clinicId, clinicUserId)).Select(r => new object[] { r.Period, r.Revenue, r.Cost, r.Expenses, r.Profit }));
}
