/*
 * Handles list, insert, edit and delete for infertility transfer type lookup entries. The injected
 * service does the work, and every call also gets the inherited ClinicId and ClinicUserId. Each
 * ActionName gives its action a lowercase name for routes that use the action token. A null from
 * the service, or false from delete, produces a 400 with no body.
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

    public class MP_FollowUpInfertilityTransferTypeController : ApiBaseController
    {
        private readonly IMP_FollowUpInfertilityTransferTypeService _service;

        public MP_FollowUpInfertilityTransferTypeController(IMP_FollowUpInfertilityTransferTypeService service)
        {
            _service = service;
        }



        [HttpGet]
        [ActionName("getall")]
        public async Task<IActionResult> GetAll()
        {
            // Only null counts as failure, so an empty collection still returns 200.
            var data = await _service.GetAll(ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }




        [HttpPost]
        [ActionName("insert")]
        public async Task<IActionResult> Insert([FromBody] MP_FollowUpInfertilityTransferTypeViewModel model)
        {
            // A non-null service result is echoed as the 200 body, and null becomes a bare 400.
            var data = await _service.Insert(model, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }




        [HttpPut]
        [ActionName("edit")]
        public async Task<IActionResult> Edit([FromBody] MP_FollowUpInfertilityTransferTypeViewModel model)
        {
            // Edit uses the same null check as insert to tell success from failure.
            var data = await _service.Edit(model, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }




        [HttpDelete]
        [ActionName("delete")]
        [Route("{id}")]
        public async Task<IActionResult> Delete(int id)
        {
            // The id is bound from the {id} route template on this action. A false return becomes
            // an empty 400.
            var data = await _service.Delete(id, ClinicId, ClinicUserId);
            if (!data)
            {
                return BadRequest();
            }
            return Ok();
        }

    }
}
