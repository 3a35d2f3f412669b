/*
 * Serves HTTP endpoints for antenatal care records under api/MP_AntenatalCare. Each action passes
 * its input to the injected service along with the inherited ClinicId and ClinicUserId. A lookup
 * that finds nothing becomes an empty 404. Insert and edit check model-binding validation first,
 * then turn a null service result into a 400 with a fixed message. A false result from delete
 * becomes an empty 400.
 */
using DoctorService.MedicalOperationSection.AntenatalSection;
using HealthyPlusCore;
using HealthyPlusCore.Models.MedicalOperationSection.AntenatalSection;
using HealthyPlusModel.MedicalOperationSection.AntenatalSection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.MedicalOperationSection.AntenatalSection
{
    [ApiController]
    [Route("api/[controller]")]
    public class MP_AntenatalCareController : ApiBaseController
    {
        private readonly IMP_AntenatalCareService _service;

        public MP_AntenatalCareController(IMP_AntenatalCareService service)
        {
            _service = service;
        }

        /// <summary>
        /// Both templates reach this action, so api/MP_AntenatalCare/7 and
        /// api/MP_AntenatalCare/GetById/7 return the same record.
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
        public async Task<IActionResult> Insert([FromBody] HealthyPlusCore.Models.MedicalOperationSection.AntenatalSection.MP_AntenatalCarePageModel model)
        {
            // Validation errors are returned as the 400 body before the service is ever called.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            var data = await _service.Insert(model, ClinicId, ClinicUserId);
            // Null is the service's only failure signal here, so the client gets one fixed message
            // whatever went wrong.
            if (data == null)
            {
                return BadRequest(new { message = "Failed to save antenatal care record. Please check the data and try again." });
            }
            return Ok(data);
        }

        [HttpPut("Edit")]
        public async Task<IActionResult> Edit([FromBody] HealthyPlusCore.Models.MedicalOperationSection.AntenatalSection.MP_AntenatalCarePageModel model)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            var data = await _service.Edit(model, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest(new { message = "Failed to update antenatal care record. Please check the data and try again." });
            }
            return Ok(data);
        }

        [HttpDelete("Delete/{id}")]
        public async Task<IActionResult> Delete(int id)
        {
            // The service answers with a bool rather than an entity: true gives an empty 200 and
            // false an empty 400.
            var result = await _service.Delete(id, ClinicId, ClinicUserId);
            if (!result)
            {
                return BadRequest();
            }
            return Ok();
        }
    }
}
