/*
 * Manages laser follow-up records through IMP_LaserService. It offers view and fetch of one record
 * by id, a list by patient id, and insert, edit and delete from an MP_LaserPageModel. Every call
 * passes ClinicId and ClinicUserId along with the id or model. The controller only translates each
 * result into a status code, so any other rules lie in the service.
 */
using ClinicServer.Middlewares;
using ClinicService.MedicalOperationSection.CosmeticSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models.MedicalOperationSection.CosmeticSection;
using HealthyPlusModel.MedicalOperationSection.CosmeticSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.MedicalOperationSection.CosmeticSection;

/// <summary>
/// Laser follow-ups; View, GetById and GetByPatientId check permissions, while Insert, Edit and
/// Delete have none.
/// </summary>
public class MP_LaserController : ApiBaseController
{
    private IMP_LaserService service;
    public MP_LaserController(IMP_LaserService service)
    {
        this.service = service;
    }

    [HttpGet]
    [Authorization(PermissionTypeEnum.LaserSectionRead)]
    [Route("{id}")]
    public async Task<IActionResult> View(int id)
    {
        // View answers a null record with 400, unlike GetById below, which uses 404 for the same
        // id.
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
    [Authorization(PermissionTypeEnum.LaserSectionRead)]
    public virtual async Task<IActionResult> GetById(int id)
    {
        var response = await service.GetById(id, ClinicId, ClinicUserId);
        // A missing record here yields 404, whereas View with the same id yields 400.
        if (response == null)
        {
            return NotFound();
        }

        return Ok(response);
    }

    /// <summary>
    /// The patient list needs ListMedicalOperationLaser, not the LaserSectionRead permission used
    /// for single records.
    /// </summary>
    [HttpGet]
    [ActionName("getbypatientid")]
    [Route("{patientId}")]
    [Authorization(PermissionTypeEnum.ListMedicalOperationLaser)]
    public async Task<IActionResult> GetByPatientId(int patientId)
    {
        // The id in the route is a patient id, not a laser record id, even though the URL shape
        // matches GetById.
        var response = await service.GetByPatientId(patientId, ClinicId, ClinicUserId);
        if (response == null)
        {
            return BadRequest();
        }

        return Ok(response);
    }

    [HttpPost]
    [ActionName("insert")]
    public virtual async Task<IActionResult> Insert(MP_LaserPageModel model)
    {
        // The record returned by the service becomes the 200 body, and a null gives 400.
        var response = await service.Insert(model, ClinicId, ClinicUserId);
        if (response == null)
        {
            return BadRequest();
        }

        return Ok(response);
    }

    [HttpPut]
    [ActionName("edit")]
    public virtual async Task<IActionResult> Edit(MP_LaserPageModel model)
    {
        // Edit follows the same rule: the service's returned object is the body, and a null gives
        // 400.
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
        var response = await service.Delete(id, ClinicId, ClinicUserId);
        // Delete reports only a flag, so success is an empty 200.
        if (!response)
        {
            return BadRequest();
        }

        return Ok();
    }
}
