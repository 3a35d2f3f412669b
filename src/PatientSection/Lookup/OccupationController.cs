/*
 * Serves occupations over HTTP entirely through the generic base controller's actions, backed by
 * the injected occupation service.
 */
using ClinicModel.PatientSection.Lookup;
using ClinicService.PatientSection.Lookup;
using HealthyPlusModel.PatientSection.Lookup;

namespace ClinicServer.Controllers.PatientSection.Lookup
{
    public class OccupationController : ApiBaseBusinessController<Occupation, OccupationViewModel, IOccupationService>
    {
        public OccupationController(IOccupationService service)
        {
            ser = service;
        }
    }
}
