/*
 * Serves operation categories over HTTP using only the actions inherited from the generic base
 * controller, backed by the injected category service.
 */
using ClinicService.OperationSection;
using HealthyPlusCore.Models.OperationSection;
using HealthyPlusModel.OperationSection;

namespace ClinicServer.Controllers.OperationSection
{
    public class OperationCategoryController : ApiBaseBusinessController<OperationCategory, OperationCategoryViewModel, IOperationCategoryService>
    {
        public OperationCategoryController(IOperationCategoryService service)
        {
            ser = service;
        }
    }
}
