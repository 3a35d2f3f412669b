/*
 * Provides list, insert, edit and delete for infertility operation lookup entries. Each action
 * forwards to the injected service with the inherited ClinicId and ClinicUserId. The ActionName
 * attributes give the actions the lowercase names getall, insert, edit and delete, which is what
 * any route using the action token will match. A null from the service, or false from delete,
 * becomes a 400 with no body.
 */
using DoctorService.MedicalOperationSection.InfertilitySection.Lookup;
using DoctorService;
using HealthyPlusCore;
using HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection.Lookup;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection.Lookup;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.MedicalOperationSection.InfertilitySection.Lookup
{

    public class MP_FollowUpInfertilityOperationController : ApiBaseController
    {
        private readonly IMP_FollowUpInfertilityOperationService _service;

        public MP_FollowUpInfertilityOperationController(IMP_FollowUpInfertilityOperationService service)
        {
            _service = service;
        }



        [HttpGet]
        [ActionName("getall")]
        public async Task<IActionResult> GetAll()
        {
            // An empty list is still 200, only null is 400.
            var data = await _service.GetAll(ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }




        [HttpPost]
        [ActionName("insert")]
        public async Task<IActionResult> Insert([FromBody] MP_FollowUpInfertilityOperationViewModel model)
        {
            // Any non-null value the service returns is sent back as the 200 body.
            var data = await _service.Insert(model, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }




        [HttpPut]
        [ActionName("edit")]
        public async Task<IActionResult> Edit([FromBody] MP_FollowUpInfertilityOperationViewModel model)
        {
            // Edit follows the same rule: a non-null result is echoed and null becomes an empty
            // 400.
            var data = await _service.Edit(model, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }




        /// <summary>
        /// Delete carries its own {id} template, which binds the id parameter. Its bool result
        /// decides between an empty 200 and an empty 400.
        /// </summary>
        [HttpDelete]
        [ActionName("delete")]
        [Route("{id}")]
        public async Task<IActionResult> Delete(int id)
        {
            var data = await _service.Delete(id, ClinicId, ClinicUserId);
            if (!data)
            {
                return BadRequest();
            }
            return Ok();
        }

    }
}
