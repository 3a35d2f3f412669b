/*
 * Exposes list, insert, edit and delete for infertility technique lookup entries. Each action
 * passes the clinic scope, ClinicId and ClinicUserId, from the base controller to the injected
 * service. Lowercase ActionName values replace the method names wherever the action token is used
 * in routing. Failures carry no detail: null from the service, or false from delete, becomes an
 * empty 400.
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

    public class MP_FollowUpInfertilityTechniqueController : ApiBaseController
    {
        private readonly IMP_FollowUpInfertilityTechniqueService _service;

        public MP_FollowUpInfertilityTechniqueController(IMP_FollowUpInfertilityTechniqueService service)
        {
            _service = service;
        }



        [HttpGet]
        [ActionName("getall")]
        public async Task<IActionResult> GetAll()
        {
            // An empty list still counts as success, since only null from the service becomes 400.
            var data = await _service.GetAll(ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }




        [HttpPost]
        [ActionName("insert")]
        public async Task<IActionResult> Insert([FromBody] MP_FollowUpInfertilityTechniqueViewModel model)
        {
            // The service's result goes back unchanged as the 200 body, and null becomes a 400.
            var data = await _service.Insert(model, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }




        [HttpPut]
        [ActionName("edit")]
        public async Task<IActionResult> Edit([FromBody] MP_FollowUpInfertilityTechniqueViewModel model)
        {
            // Edit returns whatever the service hands back, and null means the update did not go
            // through.
            var data = await _service.Edit(model, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }




        /// <summary>
        /// The {id} template on this action supplies the id. The service's bool decides between 200
        /// and 400.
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
