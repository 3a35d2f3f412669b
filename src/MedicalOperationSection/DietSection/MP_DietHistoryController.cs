/*
 * Serves HTTP endpoints for diet history records under api/MP_DietHistory. Each action forwards to
 * the injected service with the inherited ClinicId and ClinicUserId. Insert and edit reject a null
 * model, or one with no MedicalOperation, before reaching the service. Every failure returns an
 * object that echoes the inputs involved, so a caller can see why the request was refused.
 */
using System;
using HealthyPlusModel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using DoctorService.MedicalOperationSection.DietSection;
using DoctorModel.MedicalOperationSection.DietSection;

namespace ClinicServer.Controllers.MedicalOperationSection.DietSection
{
    [ApiController]
    [Route("api/[controller]")]
    public class MP_DietHistoryController : ApiBaseController
    {
        private readonly IMP_DietHistoryService _service;

        public MP_DietHistoryController(IMP_DietHistoryService service)
        {
            _service = service;
        }

        /// <summary>
        /// Both templates map here, so api/MP_DietHistory/3 and api/MP_DietHistory/GetById/3 behave
        /// the same.
        /// </summary>
        [HttpGet("{id}")]
        [HttpGet("GetById/{id}")]
        public async Task<IActionResult> GetById(int id)
        {
            var data = await _service.GetById(id, ClinicId, ClinicUserId);
            if (data == null)
            {
                // The 404 body repeats the requested id and both clinic identifiers, which shows
                // which clinic scope the lookup ran in.
                return NotFound(new { error = "GetById returned null from service", id, ClinicId, ClinicUserId });
            }
            return Ok(data);
        }

        [HttpPost("Insert")]
        public async Task<IActionResult> Insert([FromBody] MP_DietHistoryViewModel model)
        {
            // The two guards run in order, and each missing piece gets its own 400 message, so a
            // null model never reaches the MedicalOperation check.
            if (model == null)
            {
                return BadRequest(new { error = "Model is null" });
            }
            if (model.MedicalOperation == null)
            {
                return BadRequest(new { error = "MedicalOperation is null" });
            }

            var data = await _service.Insert(model, ClinicId, ClinicUserId);
            if (data == null)
            {
                // Followups falls back to 0 when the list is null, and FirstFollowup stays null
                // unless the list holds at least one entry. An empty Followup list, for example,
                // yields Followups 0 and FirstFollowup null, so building this response never
                // indexes into a missing list.
                return BadRequest(new { error = "Insert returned null from service", ClinicId, ClinicUserId, MedicalOperationId = model.MedicalOperationId, MedicalOperation = model.MedicalOperation, Followups = model.Followup?.Count ?? 0, FirstFollowup = model.Followup != null && model.Followup.Count > 0 ? model.Followup[0] : null });
            }
            return Ok(data);
        }

        [HttpPut("Edit")]
        public async Task<IActionResult> Edit([FromBody] MP_DietHistoryViewModel model)
        {
            // Edit applies the same two guards as Insert, with the same messages.
            if (model == null)
            {
                return BadRequest(new { error = "Model is null" });
            }
            if (model.MedicalOperation == null)
            {
                return BadRequest(new { error = "MedicalOperation is null" });
            }

            var data = await _service.Edit(model, ClinicId, ClinicUserId);
            if (data == null)
            {
                // The diagnostic object has the same shape as in Insert and differs only in its
                // error text.
                return BadRequest(new { error = "Edit returned null from service", ClinicId, ClinicUserId, MedicalOperationId = model.MedicalOperationId, MedicalOperation = model.MedicalOperation, Followups = model.Followup?.Count ?? 0, FirstFollowup = model.Followup != null && model.Followup.Count > 0 ? model.Followup[0] : null });
            }
            return Ok(data);
        }

        [HttpDelete("Delete/{id}")]
        public async Task<IActionResult> Delete(int id)
        {
            // When the service returns false, the 400 echoes the id. Success returns a 200 with no
            // body.
            var result = await _service.Delete(id, ClinicId, ClinicUserId);
            if (!result)
            {
                return BadRequest(new { error = "Delete returned false from service", id });
            }
            return Ok();
        }
    }
}
