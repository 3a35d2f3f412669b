/*
 * Serves searches of doctor working times by passing the search model, with clinic and user
 * context, to the injected service. A null result becomes a 400.
 */
using ClinicModel.MedicalStaffSection;
using ClinicServer.Middlewares;
using ClinicService.MedicalStaffSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models;
using HealthyPlusModel.MedicalStaffSection;
using Microsoft.AspNetCore.Mvc;


namespace ClinicServer.Controllers.MedicalStaffSection
{
    public class DoctorWorkingTimeController : ApiBaseBusinessController<DoctorWorkingTime, DoctorWorkingTimeViewModel, IDoctorWorkingTimeService>
    {

        public DoctorWorkingTimeController(IDoctorWorkingTimeService service) : base()
        {
            this.ser = service;
        }
        [HttpPost]
        [Authorization(PermissionTypeEnum.Select)]
        public async Task<IActionResult> Search(DoctorWorkingTimeSearchModel model)
        {
            // ClinicId and ClinicUserId come from the base controller and are passed with every
            // service call.
            var viewModel = await ser.Search(model, ClinicId, ClinicUserId);
            if (viewModel == null)
                return BadRequest();
            return Ok(viewModel);
        }
    }
}
