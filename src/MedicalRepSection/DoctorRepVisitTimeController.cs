/*
 * Exposes the per-doctor medical rep visit time settings over HTTP. Each action forwards to
 * IDoctorRepVisitTimeService together with the ClinicId and ClinicUserId supplied by the base
 * controller, so every service call is scoped to the caller's clinic and user. Read actions turn a
 * null result into 400. Write actions turn a false result into 400 and otherwise return an empty
 * 200.
 */
using ClinicModel.MedicalRepSection;
using ClinicServer.Middlewares;
using ClinicService.MedicalRepSection;
using HealthyPlusCore.Enums.Table;
using Microsoft.AspNetCore.Mvc;
using HealthyPlusModel.MedicalRepSection;

namespace ClinicServer.Controllers.MedicalRepSection
{
    public class DoctorRepVisitTimeController : ApiBaseBusinessController<DoctorRepVisitTime, DoctorRepVisitTimeViewModel, IDoctorRepVisitTimeService>
    {
        /// <summary>
        /// The injected service is stored in the inherited ser field, which every action here
        /// depends on.
        /// </summary>
        public DoctorRepVisitTimeController(IDoctorRepVisitTimeService service)
        {
            ser = service;
        }

        [HttpGet]
        [Route("{doctorId}")]
        [Authorization(PermissionTypeEnum.Update)]
        public async Task<IActionResult> GetByDoctor(int doctorId)
        {
            // doctorId is taken from the route segment. This read action is gated by the Update
            // permission rather than Retrieve.
            var model = await ser.GetByDoctor(doctorId, ClinicId, ClinicUserId);
            if (model == null)
                return BadRequest();
            return Ok(model);
        }

        [HttpPost]
        [Route("{doctorId}")]
        [Authorization(PermissionTypeEnum.Add)]
        public async Task<IActionResult> SaveDoctorTimes(int doctorId, List<DoctorRepVisitTimeViewModel> times)
        {
            var model = await ser.SaveDoctorTimes(doctorId, times, ClinicId, ClinicUserId);
            if (!model)
                return BadRequest();
            return Ok();
        }

        [HttpGet]
        [Authorization(PermissionTypeEnum.Retrieve)]
        public async Task<IActionResult> GetDoctorsForSettings()
        {
            var model = await ser.GetDoctorsForSettings(ClinicId, ClinicUserId);
            if (model == null)
                return BadRequest();
            return Ok(model);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Add)]
        public async Task<IActionResult> ToggleDoctorAcceptsRepVisits(int doctorId, bool accepts)
        {
            // Only the service's boolean outcome reaches the caller: false becomes a bare 400,
            // true becomes an empty 200.
            var model = await ser.ToggleDoctorAcceptsRepVisits(doctorId, accepts, ClinicId, ClinicUserId);
            if (!model)
                return BadRequest();
            return Ok();
        }

        [HttpGet]
        [Authorization(PermissionTypeEnum.Retrieve)]
        public async Task<IActionResult> GetDoctorsAcceptingVisits()
        {
            var model = await ser.GetDoctorsAcceptingVisits(ClinicId, ClinicUserId);
            if (model == null)
                return BadRequest();
            return Ok(model);
        }
    }
}
