/*
 * Handles medical-operation searches, term suggestions, clinical-note parsing and a check for a
 * patient's earlier operation of a given type. Each request goes with ClinicId and ClinicUserId to
 * IMedicalOperationService. A null result becomes 400, except in CheckPreviousMedicalOperation,
 * where it becomes 404.
 */
using ClinicServer.Middlewares;
using ClinicService.MedicalOperationSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.MedicalOperationSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.MedicalOperationSection;

public class MedicalOperationController : ApiBaseController
{
    IMedicalOperationService service;
    public MedicalOperationController(IMedicalOperationService service)
    {
        this.service = service;
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.MedicalOperation)]
    public async Task<IActionResult> Search(MedicalOperationSearchModel model)
    {
        var response = await service.Search(model, ClinicId, ClinicUserId);
        if (response == null)
        {
            return BadRequest();
        }

        return Ok(response);
    }

    [HttpPost]
    public async Task<IActionResult> SuggestByTerm(SuggestSearchModel model)
    {
        var response = await service.SuggestByTerm(model, ClinicId, ClinicUserId);
        if (response == null)
        {
            return BadRequest();
        }

        return Ok(response);
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.MedicalOperation)]
    public async Task<IActionResult> ParseClinicalNote(ParseClinicalNoteRequest model)
    {
        // Only this action catches exceptions. Anything thrown by ParseClinicalNote becomes a 400
        // whose body carries the exception message, while the other actions let exceptions
        // propagate.
        try
        {
            var response = await service.ParseClinicalNote(model, ClinicId, ClinicUserId);
            if (response == null)
            {
                return BadRequest();
            }

            return Ok(response);
        }
        catch (Exception ex)
        {
            return BadRequest(new ErrorViewModel<string>(ex.Message));
        }
    }

    [HttpGet]
    [Route("{type}/{patientId}")]
    [Authorization(PermissionTypeEnum.MedicalOperation)]
    public async Task<IActionResult> CheckPreviousMedicalOperation(int type, int patientId)
    {
        var response = await service.CheckPreviousMedicalOperation(type, patientId, ClinicId, ClinicUserId);
        if (response == null)
        {
            // A null, meaning no earlier operation was found, is reported as 404 rather than 400.
            return NotFound();
        }

        return Ok(response);
    }
}
