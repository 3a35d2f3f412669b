/*
 * Serves HTTP endpoints for infertility sheet records under api/MP_InfertilitySheet. Every action
 * forwards to the injected service, passing the inherited ClinicId and ClinicUserId as the clinic
 * scope. A lookup that returns null gives 404. Insert and edit first return model-state errors as
 * a 400, then turn a null service result into a 400 with a fixed message. Delete reports false as
 * an empty 400.
 */
using DoctorService.MedicalOperationSection.InfertilitySection;
using HealthyPlusCore;
using HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.MedicalOperationSection.InfertilitySection
{
    [ApiController]
    [Route("api/[controller]")]
    public class MP_InfertilitySheetController : ApiBaseController
    {
        private readonly IMP_InfertilitySheetService _service;

        public MP_InfertilitySheetController(IMP_InfertilitySheetService service)
        {
            _service = service;
        }

        /// <summary>
        /// Both templates map here, so api/MP_InfertilitySheet/4 and
        /// api/MP_InfertilitySheet/GetById/4 return the same record.
        /// </summary>
        [HttpGet("{id}")]
        [HttpGet("GetById/{id}")]
        public async Task<IActionResult> GetById(int id)
        {
            var data = await _service.GetById(id, ClinicId, ClinicUserId);
            if (data == null)
            {
                return NotFound();
            }
            return Ok(data);
        }

        [HttpPost("Insert")]
        public async Task<IActionResult> Insert([FromBody] HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection.MP_InfertilitySheetPageModel model)
        {
            // The service runs only when model binding and validation succeeded, and the
            // validation errors form the 400 body.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            var data = await _service.Insert(model, ClinicId, ClinicUserId);
            // The service signals failure only through null, so the client sees one fixed message
            // for every failure.
            if (data == null)
            {
                return BadRequest(new { message = "Failed to save infertility sheet record. Please check the data and try again." });
            }
            return Ok(data);
        }

        [HttpPut("Edit")]
        public async Task<IActionResult> Edit([FromBody] HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection.MP_InfertilitySheetPageModel model)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            var data = await _service.Edit(model, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest(new { message = "Failed to update infertility sheet record. Please check the data and try again." });
            }
            return Ok(data);
        }

        [HttpDelete("Delete/{id}")]
        public async Task<IActionResult> Delete(int id)
        {
            // The service returns a bool instead of a record: true gives a 200 with no body and
            // false a 400 with no body.
            var result = await _service.Delete(id, ClinicId, ClinicUserId);
            if (!result)
            {
                return BadRequest();
            }
            return Ok();
        }
    }
}
