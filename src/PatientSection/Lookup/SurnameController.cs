/*
 * Serves surnames over HTTP using only the generic base controller's actions, backed by the
 * injected surname service.
 */
using ClinicModel.PatientSection.Lookup;
using ClinicService.PatientSection.Lookup;
using HealthyPlusModel.PatientSection.Lookup;

namespace ClinicServer.Controllers.PatientSection.Lookup
{
    public class SurnameController : ApiBaseBusinessController<Surname, SurnameViewModel, ISurnameService>
    {
        public SurnameController(ISurnameService service)
        {
            ser = service;
        }
    }
}
