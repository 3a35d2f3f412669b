/*
 * Narrows an operation-record query by the optional fields of a search model. Every null field is
 * skipped, so an empty model returns the query unchanged.
 */
using ClinicModel.OperationRecordSection;
using HealthyPlusModel.OperationRecordSection;

namespace ClinicService.OperationRecordSection.Helper
{
    public interface IOperationRecordSearchHelper
    {
        IQueryable<OperationRecord> Filter(IQueryable<OperationRecord> query, OperationRecordSearchModel model);
    }

    public class OperationRecordSearchHelper : IOperationRecordSearchHelper
    {
        public IQueryable<OperationRecord> Filter(IQueryable<OperationRecord> query, OperationRecordSearchModel model)
        {
            // The upper bound becomes the midnight after DateTo and is compared with "<". A record
            // at any time on the DateTo day therefore matches, and the time part of DateTo is
            // ignored.
            var to = model.DateTo?.Date.AddDays(1);
            return query.Where(r => (model.ClinicBranchId == null || r.ClinicBranchId == model.ClinicBranchId)
                && (model.PatientId == null || r.PatientId == model.PatientId) && (model.OperationId == null || r.OperationId == model.OperationId)
                && (model.DoctorId == null || r.DoctorId == model.DoctorId) && (model.NurseId == null || r.NurseId == model.NurseId)
                && (model.CompanyId == null || r.CompanyId == model.CompanyId) && (model.IsDoctorCase == null || r.IsDoctorCase == model.IsDoctorCase)
                && (model.DateFrom == null || r.Date >= model.DateFrom) && (to == null || r.Date < to));
        }
    }
}
