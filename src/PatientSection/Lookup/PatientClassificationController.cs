/*
 * Serves patient classifications over HTTP entirely through the inherited generic base controller
 * actions, with the injected classification service assigned to ser.
 */
using ClinicModel.PatientSection.Lookup;
using ClinicService.PatientSection.Lookup;
using HealthyPlusModel.PatientSection.Lookup;

namespace ClinicServer.Controllers.PatientSection.Lookup
{
    public class PatientClassificationController : ApiBaseBusinessController<PatientClassification, PatientClassificationViewModel, IPatientClassificationService>
    {
        public PatientClassificationController(IPatientClassificationService service)
        {
            ser = service;
        }
    }
}
