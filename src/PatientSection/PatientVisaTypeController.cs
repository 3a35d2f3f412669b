/*
 * Wires PatientVisaType and its view model to IPatientVisaTypeService through the generic business
 * controller, adding no endpoints of its own.
 */
using ClinicModel.PatientSection;
using ClinicServer.Middlewares;
using ClinicService.PatientSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.PatientSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.PatientSection
{
    public class PatientVisaTypeController : ApiBaseBusinessController<PatientVisaType, PatientVisaTypeViewModel, IPatientVisaTypeService>
    {
        public PatientVisaTypeController(IPatientVisaTypeService service)
        {
            ser = service;
        }
    }
}
