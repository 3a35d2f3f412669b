/*
 * Computes doctor operation times for one operation or for a list of operations, and searches
 * stored times. The two CalculateDoctorOperationTime actions share a name and are told apart by
 * HTTP verb and route. GET takes operationId and doctorId from the path, and POST takes doctorId
 * from the path plus a list of operation ids.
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
    public class DoctorOperationTimeController : ApiBaseBusinessController<DoctorOperationTime, DoctorOperationTimeViewModel, IDoctorOperationTimeService>
    {

        public DoctorOperationTimeController(IDoctorOperationTimeService service) : base()
        {
            this.ser = service;
        }
        [HttpPost]
        [Authorization(PermissionTypeEnum.Select)]
        public async Task<IActionResult> Search(DoctorOperationTimeSearchModel model)
        {
            var viewModel = await ser.Search(model, ClinicId, ClinicUserId);
            if (viewModel == null)
                return BadRequest();
            return Ok(viewModel);
        }

        [HttpGet]
        [Route("{operationId}/{doctorId}")]
        [Authorization(PermissionTypeEnum.CalculateDoctorOperationTime)]
        public async Task<IActionResult> CalculateDoctorOperationTime(int operationId,int doctorId)
        {
            var result = await ser.CalculateDoctorOperationTime(operationId,doctorId, ClinicId, ClinicUserId);
            // Any non-null result is returned as a 200. Null becomes a 400 with no body.
            if (result!=null)
                return Ok(result);
            return BadRequest();
        }
        [HttpPost]
        [Route("{doctorId}")]
        [Authorization(PermissionTypeEnum.CalculateDoctorOperationTime)]
        public async Task<IActionResult> CalculateDoctorOperationTime(int doctorId,List<int> operationList)
        {
            // This service overload takes the list first and the doctor id second, the reverse of
            // how the route supplies them.
            var result = await ser.CalculateDoctorOperationTime(operationList, doctorId, ClinicId, ClinicUserId);
            if (result != null)
                return Ok(result);
            return BadRequest();
        }
    }
}
