/*
 * Extends the generic business controller for reception notes with a lookup of the notes for one
 * patient, scoped to the caller's clinic.
 */
using ClinicModel.PatientSection;
using ClinicServer.Middlewares;
using ClinicService.PatientSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.PatientSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.PatientSection
{
    public class ReceptionNoteController : ApiBaseBusinessController<ReceptionNote, ReceptionNoteViewModel, IReceptionNoteService>
    {
        public ReceptionNoteController(IReceptionNoteService service)
        {
            ser = service;
        }

        [HttpGet, ActionName("getbypatientid"), Route("{patientId}"), Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> GetByPatientId(int patientId)
        {
            // Scoped by patient and ClinicId but not ClinicUserId. A null result from the service
            // becomes 400; otherwise the result is returned as is.
            var res = await ser.GetByPatientId(patientId, ClinicId);

            if (res is null)
            {
                return BadRequest();
            }

            return Ok(res);
        }
    }
}
