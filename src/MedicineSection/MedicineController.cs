/*
 * Serves medicine lookup by term, passing the term and the includeIds string with clinic and user
 * context to the medicine service. A null result becomes a 400.
 */
using ClinicService.MedicineSection;
using ClinicService.OperationRecordSection.Prescription;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ClinicServer.Middlewares;
using HealthyPlusCore.Enums.Table;

namespace ClinicServer.Controllers.MedicineSection
{
    /// <summary>
    /// Medicine lookup used by pickers.
    /// </summary>
    public class MedicineController : ApiBaseController
    {
        /// <summary>
        /// The class derives from ApiBaseController rather than the business base, so the service
        /// is kept in its own field instead of ser.
        /// </summary>
        IMedicineService service;

        public MedicineController(IMedicineService service)
        {
            this.service = service;
        }

        /// <summary>
        /// search about medicine
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> SearchByTerm(string term, string includeIds)
        {
            var medicines = await service.SearchByTerm(term, includeIds, ClinicId, ClinicUserId);

            // An empty but non-null collection is still returned as a 200.
            if (medicines is null)
                return BadRequest();
            return Ok(medicines);
        }
    }
}
