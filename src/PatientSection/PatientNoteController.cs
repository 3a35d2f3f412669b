/*
 * Adds a per-patient note lookup to the generic business controller for PatientNote, which
 * supplies the remaining actions through ser.
 */
using ClinicModel.PatientSection;
using ClinicServer.Middlewares;
using ClinicService.PatientSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.PatientSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.PatientSection
{
    public class PatientNoteController : ApiBaseBusinessController<PatientNote, PatientNoteViewModel, IPatientNoteService>
    {
        public PatientNoteController(IPatientNoteService service)
        {
            ser = service;
        }

        [HttpGet, ActionName("getbypatientid"), Route("{patientId}"), Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> GetByPatientId(int patientId)
        {
            // Filters by patient and ClinicId only; ClinicUserId is not passed. A null result
            // becomes 400.
            var res = await ser.GetByPatientId(patientId, ClinicId);

            if (res is null)
            {
                return BadRequest();
            }

            return Ok(res);
        }
    }
}
