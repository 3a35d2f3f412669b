/*
 * Builds one summary row per company of a clinic, optionally for a single company. Each row has
 * the company's patient count, what it owes for operation records and sales bills charged to it in
 * the period, what it paid in the period, and the difference. All figures come from one query. The
 * remainder is computed in memory, and the paged variant slices the full list afterwards.
 */
using ClinicModel.PatientSection.Lookup;
using HealthyPlusModel;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.PatientSection;
using HealthyPlusModel.PatientSection.Lookup;
using HealthyPlusModel.StockTransactionSection.Sales;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.PatientSection.Lookup;

public interface ICompaniesStatisticsHelper
{
    Task<CompaniesStatisticsViewModel> AllCompaniesStatistics(CompanySummarySearchModel model, int clinicId);
    Task<List<CompanySummaryViewModel>> Statistics(CompanyMoneyTransactionsSearchModel model, int clinicId);
}

/// <summary>
/// Per company: its patients, what it owes for the operation records and sales bills charged to it
/// in the period, what it paid in the period and the rest.
/// </summary>
public class CompaniesStatisticsHelper(ClinicDbContext db) : ICompaniesStatisticsHelper
{
    public async Task<CompaniesStatisticsViewModel> AllCompaniesStatistics(CompanySummarySearchModel model, int clinicId)
    {
        var rows = await Statistics(model, clinicId);
        // Pages in memory after computing every row, and Count is the total before paging. A page
        // below 1 counts as 1. For example, page 3 with 10 records per page skips 20 rows and
        // takes 10.
        return new CompaniesStatisticsViewModel { Data = rows.Skip((Math.Max(model.Page, 1) - 1) * model.RecordPerPage).Take(model.RecordPerPage).ToList(), Count = rows.Count };
    }

    public async Task<List<CompanySummaryViewModel>> Statistics(CompanyMoneyTransactionsSearchModel model, int clinicId)
    {
        var from = model.From;
        // The end date is exclusive and falls on the following midnight, so a To value at any time
        // of day includes that whole day. From is used as given.
        var to = model.To?.Date.AddDays(1);
        var rows = await db.Set<Company>().Where(c => c.ClinicId == clinicId && (model.CompanyId == null || c.CompanyId == model.CompanyId))
            .OrderBy(c => c.Name).ThenBy(c => c.CompanyId)
            .Select(c => new CompanySummaryViewModel
            {
                CompanyId = c.CompanyId,
                Name = c.Name,
                PatientsCount = db.Set<Patient>().Count(p => p.CompanyId == c.CompanyId),
                Owed = db.Set<OperationRecord>().Where(r => r.CompanyId == c.CompanyId && (from == null || r.Date >= from) && (to == null || r.Date < to)).Sum(r => r.Price - r.Discount)
                    + db.Set<SalesBill>().Where(b => b.CompanyId == c.CompanyId && (from == null || b.Date >= from) && (to == null || b.Date < to)).Sum(b => b.Total - b.Discount),
                Paid = db.Set<CompanyMoneyTransaction>().Where(t => t.CompanyId == c.CompanyId && (from == null || t.Date >= from) && (to == null || t.Date < to)).Sum(t => t.Amount)
            }).ToListAsync();
        // Remaining is owed minus paid, so payments above what is owed give a negative value.
        rows.ForEach(r => r.Remaining = r.Owed - r.Paid);
        return rows;
    }
}
