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
    Task<List<ProfitLossViewModel>> Report(ProfitLossReportSearchModel m, int c, string u);
    Task<List<ClinicMoneyTransaction>> Detail(ProfitLossReportSearchModel m, int c, string u);
    Task<List<ExpenseCategory>> GetExpenseCategorySettings(int c);
    Task<string> ExportExcel(ProfitLossReportSearchModel m, int c, string u, string language);
}

public class ProfitLossReportService(ClinicDbContext db, IMapper mapper, IFileHelper fileHelper) : ClinicMoneyTransactionService(db, mapper), IProfitLossReportService
{
    public Task<List<ProfitLossViewModel>> Report(ProfitLossReportSearchModel m, int c, string u) =>
        ProfitLoss(m, c, t => t.Date.ToString("yyyy-MM"));

    public async Task<List<ClinicMoneyTransaction>> Detail(ProfitLossReportSearchModel m, int c, string u) =>
        (await Lines(m, c)).Where(l => l.figure == m.Figure).Select(l => l.t).ToList();

    public Task<List<ExpenseCategory>> GetExpenseCategorySettings(int c) => db.Set<ExpenseCategory>().Where(e => e.ClinicId == c).ToListAsync();

    public async Task<string> ExportExcel(ProfitLossReportSearchModel m, int c, string u, string language) =>
        await fileHelper.WriteReport("ProfitLoss.xls", language == "ar" ? ["الفترة", "الإيرادات", "التكلفة", "المصروفات", "الربح"] : ["Period", "Revenue", "Cost", "Expenses", "Profit"],
            (await Report(m, c, u)).Select(r => new object[] { r.Period, r.Revenue, r.Cost, r.Expenses, r.Profit }));
}
