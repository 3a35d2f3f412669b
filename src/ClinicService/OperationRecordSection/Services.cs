using AutoMapper;
using ClinicModel.OperationRecordSection;
using HealthyPlusCore;
using HealthyPlusModel;
using HealthyPlusModel.OperationRecordSection;

namespace ClinicService.OperationRecordSection
{
    public interface IOperationFollowUpMessageTemplateService { }
    public interface IOperationRecordConsumableService { }
    public interface IOperationRecordDiscountReasonService : IBaseBusinessService<OperationRecordDiscountReason, OperationRecordDiscountReasonViewModel>
    {
    }
    public interface IOperationRecordScheduledMessageService { }
    public interface IOperationRecordService { }
    public interface IOperationRecordStatisticsService { }
    public interface IOperationRecordSummeryService { }
    public interface IReturnedOperationRecordReceiptService { }
    public class OperationFollowUpMessageTemplateService : IOperationFollowUpMessageTemplateService { }
    public class OperationRecordConsumableService : IOperationRecordConsumableService { }
    public class OperationRecordDiscountReasonService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<OperationRecordDiscountReason, OperationRecordDiscountReasonViewModel>(db, mapper), IOperationRecordDiscountReasonService
    {
    }
    public class OperationRecordScheduledMessageService : IOperationRecordScheduledMessageService { }
    public class OperationRecordService : IOperationRecordService { }
    public class OperationRecordStatisticsService : IOperationRecordStatisticsService { }
    public class OperationRecordSummeryService : IOperationRecordSummeryService { }
    public class ReturnedOperationRecordReceiptService : IReturnedOperationRecordReceiptService { }
}
