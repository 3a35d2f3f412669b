/*
 * Views, fetches, inserts, edits and deletes cosmetic procedure records. Each action forwards the
 * id or page model, together with ClinicId and ClinicUserId, to the concrete
 * MP_CosmeticProcedureService. The results map to HTTP codes in one way: a null object or a false
 * flag becomes an error status, and anything else is returned with 200.
 */
using ClinicService.MedicalOperationSection.CosmeticSection;
using HealthyPlusCore.Models.MedicalOperationSection.CosmeticSection;
using HealthyPlusModel.MedicalOperationSection.CosmeticSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.MedicalOperationSection.CosmeticSection;

public class MP_CosmeticProceduresController : ApiBaseController
{
    private MP_CosmeticProcedureService service;
    public MP_CosmeticProceduresController(MP_CosmeticProcedureService service)
    {
        this.service = service;
    }

    [HttpGet]
    [Route("{id}")]
    public async Task<IActionResult> View(int id)
    {
        var response = await service.View(id, ClinicId, ClinicUserId);
        if (response == null)
        {
            return BadRequest();
        }

        return Ok(response);

    }

    [HttpGet]
    [ActionName("getbyid")]
    [Route("{id}")]
    public virtual async Task<IActionResult> GetById(int id)
    {
        var response = await service.GetById(id, ClinicId, ClinicUserId);
        // View and GetById both route on {id}, but a null from View gives 400 while a null from
        // GetById gives 404.
        if (response == null)
        {
            return NotFound();
        }

        return Ok(response);
    }

    [HttpPost]
    [ActionName("insert")]
    public virtual async Task<IActionResult> Insert(MP_CosmeticProcedurePageModel model)
    {
        // The object returned by the service becomes the 200 body, and a null gives 400. Edit
        // below follows the same rule.
        var response = await service.Insert(model, ClinicId, ClinicUserId);
        if (response == null)
        {
            return BadRequest();
        }

        return Ok(response);
    }

    [HttpPut]
    [ActionName("edit")]
    public virtual async Task<IActionResult> Edit(MP_CosmeticProcedurePageModel model)
    {
        var response = await service.Edit(model, ClinicId, ClinicUserId);
        if (response == null)
        {
            return BadRequest();
        }

        return Ok(response);
    }

    [HttpDelete]
    [ActionName("delete")]
    [Route("{id}")]
    public virtual async Task<IActionResult> Delete(int id)
    {
        // Delete returns only a flag, so success is an empty 200 with no body.
        var response = await service.Delete(id, ClinicId, ClinicUserId);
        if (!response)
        {
            return BadRequest();
        }

        return Ok();
    }
}
