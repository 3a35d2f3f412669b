using AutoMapper;
using ClinicModel.ClinicSection;
using ClinicModel.ExpenseSection;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusModel;
using HealthyPlusModel.ExpenseSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.ClinicSection;

public interface IProfitLossReportService
{
    Task<List<ProfitLossViewModel>> Report(ProfitLossReportSearchModel m, int c, string u);
    Task<List<ClinicMoneyTransactionViewModel>> Detail(ProfitLossReportSearchModel m, int c, string u);
    Task<List<ExpenseCategoryViewModel>> GetExpenseCategorySettings(int c);
    Task<string> ExportExcel(ProfitLossReportSearchModel m, int c, string u, string language);
}

/// <summary>Period is Day, Month (the default) or Year; Figure (Revenue, Cost or Expenses) picks the lines of Detail.</summary>
public class ProfitLossReportService(ClinicDbContext db, IMapper mapper, IFileHelper fileHelper) : ClinicMoneyTransactionService(db, mapper), IProfitLossReportService
{
    public Task<List<ProfitLossViewModel>> Report(ProfitLossReportSearchModel m, int c, string u) =>
        ProfitLoss(m, c, t => t.Date.ToString(m.Period == "Day" ? "yyyy-MM-dd" : m.Period == "Year" ? "yyyy" : "yyyy-MM"));

    public async Task<List<ClinicMoneyTransactionViewModel>> Detail(ProfitLossReportSearchModel m, int c, string u) =>
        mapper.Map<List<ClinicMoneyTransactionViewModel>>((await Lines(m, c)).Where(l => l.figure == m.Figure).Select(l => l.t));

    public async Task<List<ExpenseCategoryViewModel>> GetExpenseCategorySettings(int c) =>
        mapper.Map<List<ExpenseCategoryViewModel>>(await db.Set<ExpenseCategory>().Where(e => e.ClinicId == c).ToListAsync());

    public async Task<string> ExportExcel(ProfitLossReportSearchModel m, int c, string u, string language) =>
        await fileHelper.WriteReport("ProfitLoss.xls", language == "ar" ? ["الفترة", "الإيرادات", "التكلفة", "المصروفات", "الربح"] : ["Period", "Revenue", "Cost", "Expenses", "Profit"],
            (await Report(m, c, u)).Select(r => new object[] { r.Period, r.Revenue, r.Cost, r.Expenses, r.Profit }));
}
