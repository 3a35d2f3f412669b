/*
 * Wires operation record discount reasons to the generic base business controller, giving it the
 * discount reason entity, view model and service types; no actions are declared here, so any
 * endpoints come from that base class.
 */
using ClinicModel.OperationRecordSection;
using ClinicService.OperationRecordSection;
using Microsoft.AspNetCore.Mvc;
using HealthyPlusCore.Enums.Table;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusModel.OperationRecordSection;

namespace ClinicServer.Controllers.OperationRecordSection
{
    public class OperationRecordDiscountReasonController : ApiBaseBusinessController<OperationRecordDiscountReason, OperationRecordDiscountReasonViewModel, IOperationRecordDiscountReasonService>
    {
        public OperationRecordDiscountReasonController(IOperationRecordDiscountReasonService service)
        {
            ser = service;
        }
    }
}
