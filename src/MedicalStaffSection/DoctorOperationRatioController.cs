/*
 * Recalculates doctor ratios for operation records, one record at a time or in bulk, and searches
 * ratios. The bulk action awaits the same service method as the single-record action once per
 * distinct id. It records per-id failures instead of stopping, so one bad id does not block the
 * rest.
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
    public class DoctorOperationRatioController : ApiBaseBusinessController<DoctorOperationRatio, DoctorOperationRatioViewModel, IDoctorOperationRatioService>
    {

        public DoctorOperationRatioController(IDoctorOperationRatioService service) : base()
        {
            this.ser = service;
        }
        [HttpPost]
        [Authorization(PermissionTypeEnum.Select)]
        public async Task<IActionResult> Search(DoctorOperationRatioSearchModel model)
        {
            var viewModel = await ser.Search(model, ClinicId, ClinicUserId);
            if (viewModel == null)
                return BadRequest();
            return Ok(viewModel);
        }

        [HttpGet]
        [Route("{operationRecordId}")]
        [Authorization(PermissionTypeEnum.UpdateDoctorRatio)]
        public async Task<IActionResult> UpdateDoctorRatio(int operationRecordId)
        {
            // The ratio is changed through a GET request. Only a true result gives a 200.
            var result= await ser.UpdateDoctorRatio(operationRecordId, ClinicId, ClinicUserId);
            if (result == true)
                return Ok();
            return BadRequest();
        }

        [HttpPost]
        [Route("bulk-update")]
        [Authorization(PermissionTypeEnum.UpdateDoctorRatio)]
        public async Task<IActionResult> BulkUpdateDoctorRatios([FromBody] List<int> operationRecordIds)
        {
            // A null or empty list returns a 200 with zero counts without calling the service.
            if (operationRecordIds == null || operationRecordIds.Count == 0)
                return Ok(new { success = true, total = 0, updated = 0, failed = Array.Empty<object>() });

            var failed = new List<object>();
            int updated = 0;
            // Duplicates are removed so each record is recalculated once, and total counts
            // distinct ids, e.g. [5, 5, 7] gives a total of 2.
            var distinctIds = operationRecordIds.Distinct().ToList();
            foreach (var id in distinctIds)
            {
                // Calls run one after another, and an exception from one id is caught so the loop
                // continues with the next.
                try
                {
                    var result = await ser.UpdateDoctorRatio(id, ClinicId, ClinicUserId);
                    if (result)
                    {
                        updated++;
                        continue;
                    }
                    failed.Add(new { id, error = "UpdateDoctorRatio returned false" });
                }
                catch (Exception ex)
                {
                    failed.Add(new { id, error = ex.Message });
                }
            }
            // The status is 200 even when every id fails. For 3 ids where one returns false, the
            // body has success false, total 3, updated 2 and one failed entry.
            return Ok(new { success = failed.Count == 0, total = distinctIds.Count, updated, failed });
        }
    }
}
