using AutoMapper;
using ClinicModel.OperationRecordSection;
using HealthyPlusCore;
using HealthyPlusModel;
using HealthyPlusModel.OperationRecordSection;

namespace ClinicService.OperationRecordSection
{
    public interface IOperationRecordConsumableService { }
    public interface IOperationRecordDiscountReasonService : IBaseBusinessService<OperationRecordDiscountReason, OperationRecordDiscountReasonViewModel>
    {
    }
    public interface IOperationRecordStatisticsService { }
    public interface IOperationRecordSummeryService { }
    public class OperationRecordConsumableService : IOperationRecordConsumableService { }
    public class OperationRecordDiscountReasonService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<OperationRecordDiscountReason, OperationRecordDiscountReasonViewModel>(db, mapper), IOperationRecordDiscountReasonService
    {
    }
    public class OperationRecordStatisticsService : IOperationRecordStatisticsService { }
    public class OperationRecordSummeryService : IOperationRecordSummeryService { }
}
