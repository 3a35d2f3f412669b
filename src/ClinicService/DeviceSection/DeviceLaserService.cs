/*
 * Records laser sessions, each being shots fired by a clinic device on a patient under an
 * operation record, and serves filtered search, per-day statistics and a spreadsheet export.
 * Filter builds the shared clinic-limited query, which Search, GetStatistics and
 * ExportDeviceLaserReport each order or group in their own way. Valid guards both Insert and Edit,
 * so a session only links a patient's operation record and a device of the same clinic.
 */
using AutoMapper;
using ClinicModel.DeviceSection;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusCore;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.DeviceSection;
using HealthyPlusModel.OperationRecordSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.DeviceSection
{
    public interface IDeviceLaserService : IBaseBusinessService<DeviceLaser, DeviceLaserViewModel>
    {
        Task<SearchResponseViewModel> Search(DeviceLaserSearchModel model, int clinicId, string clinicUserId);
        Task<List<DeviceLaserStatisticViewModel>> GetStatistics(DeviceLaserSearchModel model, int clinicId, string clinicUserId);
        Task<string> ExportDeviceLaserReport(DeviceLaserSearchModel model, int clinicId, string clinicUserId, string lang);
    }

    public class DeviceLaserService(ClinicDbContext db, IMapper mapper, IFileHelper fileHelper) : BaseBusinessService<DeviceLaser, DeviceLaserViewModel>(db, mapper), IDeviceLaserService
    {
        /// <summary>
        /// Loads the device, the patient and the operation record's operation, which mapping and
        /// the export rows read.
        /// </summary>
        protected override IQueryable<DeviceLaser> Query(int clinicId) =>
            base.Query(clinicId).Include(l => l.Device).Include(l => l.Patient).Include(l => l.OperationRecord.Operation);

        /// <summary>
        /// Each set filter narrows the query further. From counts from midnight of its day, and To
        /// covers its whole day by comparing below the next midnight, so a To of the 5th includes a
        /// session at 23:50 on the 5th.
        /// </summary>
        private IQueryable<DeviceLaser> Filter(DeviceLaserSearchModel model, int clinicId)
        {
            var query = Query(clinicId);
            if (model.DeviceId.HasValue)
                query = query.Where(l => l.DeviceId == model.DeviceId);
            if (model.PatientId.HasValue)
                query = query.Where(l => l.PatientId == model.PatientId);
            if (model.OperationRecordId.HasValue)
                query = query.Where(l => l.OperationRecordId == model.OperationRecordId);
            if (model.From.HasValue)
                query = query.Where(l => l.Date >= model.From.Value.Date);
            if (model.To.HasValue)
                query = query.Where(l => l.Date < model.To.Value.Date.AddDays(1));
            return query;
        }

        /// <summary>
        /// True only when shots are positive, the operation record is in this clinic and belongs to
        /// the same patient, and the device is this clinic's; all of this is checked in one
        /// database query.
        /// </summary>
        private Task<bool> Valid(DeviceLaserViewModel model, int clinicId) =>
            db.Set<OperationRecord>().AnyAsync(r => model.Shots > 0 && r.OperationRecordId == model.OperationRecordId && r.ClinicId == clinicId
                && r.PatientId == model.PatientId && db.Set<Device>().Any(d => d.DeviceId == model.DeviceId && d.ClinicId == clinicId));

        /// <summary>
        /// Returns null instead of inserting when Valid fails.
        /// </summary>
        public override async Task<DeviceLaserViewModel> Insert(DeviceLaserViewModel model, int clinicId, string clinicUserId)
        {
            return await Valid(model, clinicId) ? await base.Insert(model, clinicId, clinicUserId) : null;
        }

        /// <summary>
        /// Validates the incoming values rather than the stored row, and returns null when they
        /// fail.
        /// </summary>
        public override async Task<DeviceLaserViewModel> Edit(DeviceLaserViewModel model, int clinicId, string clinicUserId)
        {
            return await Valid(model, clinicId) ? await base.Edit(model, clinicId, clinicUserId) : null;
        }

        public Task<SearchResponseViewModel> Search(DeviceLaserSearchModel model, int clinicId, string clinicUserId)
        {
            return Page(Filter(model, clinicId).OrderByDescending(l => l.Date), model);
        }

        /// <summary>
        /// Sums shots per device, operation and calendar day. Two sessions of 300 and 200 shots on
        /// one device for the same operation that day give one row of 500. Shots are cast to long
        /// so totals beyond the int range still fit.
        /// </summary>
        public Task<List<DeviceLaserStatisticViewModel>> GetStatistics(DeviceLaserSearchModel model, int clinicId, string clinicUserId)
        {
            return Filter(model, clinicId)
                .GroupBy(l => new { l.DeviceId, l.Device.Name, l.OperationRecord.OperationId, OperationName = l.OperationRecord.Operation.Name, l.Date.Date })
                .Select(g => new DeviceLaserStatisticViewModel
                {
                    DeviceId = g.Key.DeviceId,
                    DeviceName = g.Key.Name,
                    OperationId = g.Key.OperationId,
                    OperationName = g.Key.OperationName,
                    Date = g.Key.Date,
                    Shots = g.Sum(l => (long)l.Shots)
                })
                .OrderBy(s => s.Date).ThenBy(s => s.DeviceName).ThenBy(s => s.OperationName)
                .ToListAsync();
        }

        /// <summary>
        /// Rows run oldest first, with times shown to the minute. The headers are Arabic when lang
        /// is "ar" and English for any other value, including null.
        /// </summary>
        public async Task<string> ExportDeviceLaserReport(DeviceLaserSearchModel model, int clinicId, string clinicUserId, string lang)
        {
            var rows = await Filter(model, clinicId).OrderBy(l => l.Date).ToListAsync();
            var headers = lang == "ar"
                ? new[] { "التاريخ", "الجهاز", "المريض", "العملية", "عدد الطلقات", "ملاحظات" }
                : new[] { "Date", "Device", "Patient", "Operation", "Shots", "Note" };
            return await fileHelper.WriteReport("DeviceLaserReport.xls", headers,
                rows.Select(l => new object[] { l.Date.ToString("yyyy-MM-dd HH:mm"), l.Device.Name, l.Patient.FullName, l.OperationRecord.Operation.Name, l.Shots, l.Note }));
        }
    }
}
