/*
 * Operation record discount reasons get the base CRUD service unchanged. The interface and class
 * only bind the entity and view model types to it.
 */
using AutoMapper;
using ClinicModel.OperationRecordSection;
using HealthyPlusCore;
using HealthyPlusModel;
using HealthyPlusModel.OperationRecordSection;

namespace ClinicService.OperationRecordSection
{
    public interface IOperationRecordDiscountReasonService : IBaseBusinessService<OperationRecordDiscountReason, OperationRecordDiscountReasonViewModel>
    {
    }
    public class OperationRecordDiscountReasonService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<OperationRecordDiscountReason, OperationRecordDiscountReasonViewModel>(db, mapper), IOperationRecordDiscountReasonService
    {
    }
}
