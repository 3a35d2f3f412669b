using ClinicService.MedicineSection;
using ClinicService.OperationRecordSection.Prescription;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ClinicServer.Middlewares;
using HealthyPlusCore.Enums.Table;

namespace ClinicServer.Controllers.MedicineSection
{
    /// <summary>
    /// Medicine lookup used by pickers; the service field is named sd.
    /// </summary>
    public class MedicineController : ApiBaseController
    {
        IMedicineService sd;

        public MedicineController(IMedicineService service)
        {
            sd = service;
        }

        /// <summary>
        /// search about medicine
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> SearchByTerm(string term, string includeIds)
        {
            var medicines = await sd.SearchByTerm(term, includeIds, ClinicId, ClinicUserId);

            // Null from the service is a 400; callers must handle that rather than an empty array.
            if (medicines is null)
                return BadRequest();
            return Ok(medicines);
        }
    }
}
