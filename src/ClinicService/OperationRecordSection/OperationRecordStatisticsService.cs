/*
 * Builds per-operation, per-doctor, per-month totals of operation records for one clinic, using
 * the shared search filter, and exports them as a spreadsheet report. Search does the grouping and
 * summing in the database and orders the result by year and month. The export reads the view
 * model's properties by reflection, both for the English headers and for each row's values, so a
 * column's header and value come from the same property.
 */
using ClinicModel.OperationRecordSection;
using ClinicService.OperationRecordSection.Helper;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusModel;
using HealthyPlusModel.OperationRecordSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.OperationRecordSection
{
    public interface IOperationRecordStatisticsService
    {
        Task<List<OperationRecordStatisticsViewModel>> Search(OperationRecordSearchModel model, int clinicId, string clinicUserId);
        Task<string> ExportOperationRecordStatisticsReport(OperationRecordStatisticsSearchModel model, int clinicId, string clinicUserId, string lang);
    }

    public class OperationRecordStatisticsService(ClinicDbContext db, IOperationRecordSearchHelper helper, IFileHelper fileHelper) : IOperationRecordStatisticsService
    {
        public Task<List<OperationRecordStatisticsViewModel>> Search(OperationRecordSearchModel model, int clinicId, string clinicUserId)
        {
            // The clinic filter is applied before the search filter. Each group's Count is the
            // number of records, and DoctorShare is the sum of their DoctorRatio values.
            return helper.Filter(db.Set<OperationRecord>().Where(r => r.ClinicId == clinicId), model)
                .GroupBy(r => new { r.OperationId, r.Operation.Name, r.DoctorId, Doctor = r.Doctor.Name, r.Date.Year, r.Date.Month })
                .Select(g => new OperationRecordStatisticsViewModel { Operation = g.Key.Name, Doctor = g.Key.Doctor, Year = g.Key.Year, Month = g.Key.Month, Count = g.Count(),
                    Price = g.Sum(r => r.Price), Discount = g.Sum(r => r.Discount), Paid = g.Sum(r => r.Paid), DoctorShare = g.Sum(r => r.DoctorRatio) })
                .OrderBy(s => s.Year).ThenBy(s => s.Month).ToListAsync();
        }

        public async Task<string> ExportOperationRecordStatisticsReport(OperationRecordStatisticsSearchModel model, int clinicId, string clinicUserId, string lang)
        {
            // The English headers are these property names. The fixed Arabic list lines up with
            // the values only while it matches the properties' order.
            var p = typeof(OperationRecordStatisticsViewModel).GetProperties();
            return await fileHelper.WriteReport("OperationRecordStatistics.xls", lang == "ar"
                ? ["العملية", "الطبيب", "السنة", "الشهر", "العدد", "حصة الطبيب", "السعر", "الخصم", "المدفوع", "المتبقي"] : p.Select(x => x.Name),
                (await Search(model, clinicId, clinicUserId)).Select(s => p.Select(x => x.GetValue(s))));
        }
    }
}
