/*
 * Reads and saves injection marks and diet-history body zones for medical operations, delegating
 * to IInjectionMapCommonHelper. Read actions need the MedicalOperation permission and save actions
 * need AddEditMedicalOperation. Most helper calls get only ClinicId. The injection-mark save also
 * passes ClinicUserId and the user type.
 */
using ClinicServer.Middlewares;
using DraleTecCommonHelper.MedicalOperationSection.InjectionMap;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models.MedicalOperationSection.InjectionMap;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.MedicalOperationSection.InjectionMap;

/// <summary>
/// Actions are reached under MedicalOperation/ followed by the method name, not the controller
/// name. An action's own Route template is appended after that.
/// </summary>
[Route("MedicalOperation/[action]")]
public class InjectionMapController : ApiBaseController
{
    IInjectionMapCommonHelper service;
    public InjectionMapController(IInjectionMapCommonHelper service)
    {
        this.service = service;
    }

    [HttpGet]
    [Authorization(PermissionTypeEnum.MedicalOperation)]
    public async Task<IActionResult> GetBodyZones()
    {
        // There is no null check, so whatever GetAllZones returns is sent with 200.
        var response = await service.GetAllZones();
        return Ok(response);
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.MedicalOperation)]
    public async Task<IActionResult> GetPatientInjectionMarks(PatientInjectionMarkSearchModel model)
    {
        var response = await service.GetMarksByPatient(model, ClinicId);
        if (response == null)
            return BadRequest();
        return Ok(response);
    }

    [HttpGet]
    [Route("{medicalOperationId:int}")]
    [Authorization(PermissionTypeEnum.MedicalOperation)]
    public async Task<IActionResult> GetInjectionMarksByMedicalOperation(int medicalOperationId)
    {
        var response = await service.GetMarksByMedicalOperation(medicalOperationId, ClinicId);
        if (response == null)
            return BadRequest();
        return Ok(response);
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.AddEditMedicalOperation)]
    public async Task<IActionResult> SavePatientInjectionMarks(SavePatientInjectionMarksModel model)
    {
        // UserTypeEnum.ClinicUser is passed with ClinicUserId, so the helper receives both the
        // user's id and the kind of user.
        var response = await service.SaveMarksForMedicalOperation(model, ClinicId, ClinicUserId, UserTypeEnum.ClinicUser);
        if (!response)
            return BadRequest();
        // The body is a literal true, not the helper's result. The diet-zone save below does the
        // same.
        return Ok(true);
    }

    [HttpGet]
    [Route("{medicalOperationId:int}")]
    [Authorization(PermissionTypeEnum.MedicalOperation)]
    public async Task<IActionResult> GetDietHistoryBodyZones(int medicalOperationId)
    {
        var response = await service.GetDietZones(medicalOperationId, ClinicId);
        if (response == null)
            return BadRequest();
        return Ok(response);
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.AddEditMedicalOperation)]
    public async Task<IActionResult> SaveDietHistoryBodyZones(SaveDietHistoryBodyZonesModel model)
    {
        // Unlike the injection-mark save, this call passes no user id or user type, only ClinicId.
        var response = await service.SaveDietZones(model, ClinicId);
        if (!response)
            return BadRequest();
        return Ok(true);
    }
}
