/*
 * Serves HTTP endpoints for follow-up infertility records under api/MP_FollowUpInfertility. Each
 * action hands its input to the injected service along with the inherited ClinicId and
 * ClinicUserId. A lookup returning null becomes 404. Insert and edit return model-state errors as
 * a 400 before calling the service, and a null service result as a 400 with a fixed message.
 * Delete turns false into an empty 400 and true into an empty 200.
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
    public class MP_FollowUpInfertilityController : ApiBaseController
    {
        private readonly IMP_FollowUpInfertilityService _service;

        public MP_FollowUpInfertilityController(IMP_FollowUpInfertilityService service)
        {
            _service = service;
        }

        /// <summary>
        /// Either template reaches this action, so api/MP_FollowUpInfertility/9 and
        /// api/MP_FollowUpInfertility/GetById/9 return the same record.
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
        public async Task<IActionResult> Insert([FromBody] HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection.MP_FollowUpInfertilityPageModel model)
        {
            // Validation failures stop the request here, and their errors are returned as the 400
            // body.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            var data = await _service.Insert(model, ClinicId, ClinicUserId);
            // The message is the same whatever made the service return null, so the cause has to
            // be found on the server side.
            if (data == null)
            {
                return BadRequest(new { message = "Failed to save follow-up infertility record. Please check the data and try again." });
            }
            return Ok(data);
        }

        [HttpPut("Edit")]
        public async Task<IActionResult> Edit([FromBody] HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection.MP_FollowUpInfertilityPageModel model)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            var data = await _service.Edit(model, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest(new { message = "Failed to update follow-up infertility record. Please check the data and try again." });
            }
            return Ok(data);
        }

        [HttpDelete("Delete/{id}")]
        public async Task<IActionResult> Delete(int id)
        {
            // The bool result picks the response: false gives an empty 400, true an empty 200.
            var result = await _service.Delete(id, ClinicId, ClinicUserId);
            if (!result)
            {
                return BadRequest();
            }
            return Ok();
        }
    }
}
