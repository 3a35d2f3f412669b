/*
 * Exposes medical operation types as a system lookup. Every action comes from the generic
 * ApiBaseSystemLookupController base, and the constructor only hands the injected service to ser.
 */
using ClinicService.MedicalOperationSection;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusModel.MedicalOperationSection;

namespace ClinicServer.Controllers.MedicalOperationSection;

public class MedicalOperationTypeController : ApiBaseSystemLookupController<MedicalOperationType, MedicalOperationTypeViewModel, IMedicalOperationTypeService>
{
    public MedicalOperationTypeController(IMedicalOperationTypeService service)
    {
        ser = service;
    }
}
