/*
 * Serves the clinic's marketing tools from three injected services: messaging senders with their
 * WhatsApp linking and ratings; campaigns with audience preview, launch, pause, resume, cancel,
 * messages and logs; and patient app banners. Every action passes the caller's ClinicId and
 * ClinicUserId along with its own arguments, so each service call is scoped to that clinic and
 * user. Results map to responses in three ways. A null or false result becomes an empty 400,
 * wrapped actions turn any exception into a 400 carrying its message, and the two rating reads
 * return whatever comes back.
 */
using ClinicModel.MarketingCampaignSection;
using ClinicService.MarketingCampaignSection;
using ClinicServer;
using ClinicServer.Middlewares;
using HealthyPlusCore.Enums.Table;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.MarketingCampaignSection;

public class MarketingCampaignController : ApiBaseController
{
    /// <summary>
    /// Campaign search, the campaign lifecycle, messages and logs go through this service.
    /// </summary>
    private IMarketingCampaignService _service;
    /// <summary>
    /// Sender CRUD, WhatsApp linking and the rating reads all use this service.
    /// </summary>
    private IClinicSmmSenderService _smmSenderService;
    /// <summary>
    /// Used only by the banner actions at the end of the class.
    /// </summary>
    private IPatientAppBannerService _patientAppBannerService;
    public MarketingCampaignController(
        IMarketingCampaignService service,
        IClinicSmmSenderService smmSenderService,
        IPatientAppBannerService patientAppBannerService)
    {
        _service = service;
        _smmSenderService = smmSenderService;
        _patientAppBannerService = patientAppBannerService;
    }

    [HttpGet]
    [ActionName("getSmmSenders")]
    [Authorization(PermissionTypeEnum.ViewDetails)]
    public async Task<IActionResult> GetSmmSenders()
    {
        // A null sender list is answered with 400 rather than an empty 200.
        var result = await _smmSenderService.GetAll(ClinicId, ClinicUserId);
        if (result == null)
            return BadRequest();
        return Ok(result);
    }

    /// <summary>
    /// Although this is a GET, it calls the service's connection-status refresh for the sender
    /// whose id is in the path.
    /// </summary>
    [HttpGet]
    [ActionName("refreshSmmSenderConnection")]
    [Route("refreshSmmSenderConnection/{id}")]
    [Authorization(PermissionTypeEnum.ViewDetails)]
    public async Task<IActionResult> RefreshSmmSenderConnection(int id)
    {
        var result = await _smmSenderService.RefreshConnectionStatus(id, ClinicId, ClinicUserId);
        if (result == null)
            return BadRequest();
        return Ok(result);
    }

    [HttpGet]
    [ActionName("getRatingStats")]
    [Authorization(PermissionTypeEnum.ViewDetails)]
    public async Task<IActionResult> GetRatingStats()
    {
        // Unlike the sender list, a null result here is not turned into 400.
        var result = await _smmSenderService.GetRatingStats(ClinicId, ClinicUserId);
        return Ok(result);
    }

    [HttpGet]
    [ActionName("getRatings")]
    [Authorization(PermissionTypeEnum.ViewDetails)]
    public async Task<IActionResult> GetRatings()
    {
        // Likewise returned as is, with no null check.
        var result = await _smmSenderService.GetRatings(ClinicId, ClinicUserId);
        return Ok(result);
    }

    [HttpPost]
    [ActionName("insertSmmSender")]
    [Authorization(PermissionTypeEnum.Insert)]
    public async Task<IActionResult> InsertSmmSender(ClinicSmmSenderViewModel model)
    {
        // The controller validates nothing itself; a null result from Insert becomes 400.
        var result = await _smmSenderService.Insert(model, ClinicId, ClinicUserId);
        if (result == null)
            return BadRequest();
        return Ok(result);
    }

    [HttpPut]
    [ActionName("editSmmSender")]
    [Authorization(PermissionTypeEnum.Update)]
    public async Task<IActionResult> EditSmmSender(ClinicSmmSenderViewModel model)
    {
        // Edit follows the same rule: null means 400, and anything else is returned.
        var result = await _smmSenderService.Edit(model, ClinicId, ClinicUserId);
        if (result == null)
            return BadRequest();
        return Ok(result);
    }

    [HttpDelete]
    [ActionName("deleteSmmSender")]
    [Route("deleteSmmSender/{id}")]
    [Authorization(PermissionTypeEnum.Delete)]
    public async Task<IActionResult> DeleteSmmSender(int id)
    {
        // Delete reports failure in two ways: false becomes a 400 with the fixed "Sender not
        // found." message, and a thrown exception becomes a 400 with its own message.
        try
        {
            var result = await _smmSenderService.Delete(id, ClinicId, ClinicUserId);
            if (!result)
                return BadRequest(new ClinicModel.MessageViewModel("Sender not found."));
            // result can only be true here, so the body is always true.
            return Ok(result);
        }
        catch (Exception ex)
        {
            return BadRequest(new ClinicModel.MessageViewModel(ex.Message));
        }
    }

    [HttpPost]
    [ActionName("startWhatsAppLink")]
    [Authorization(PermissionTypeEnum.Insert)]
    public async Task<IActionResult> StartWhatsAppLink(SmmWhatsAppLinkStartModel model)
    {
        try
        {
            // The linking calls (start, refresh QR, check, complete) are independent requests.
            // Nothing here enforces their order; each goes straight to the sender service.
            var result = await _smmSenderService.StartWhatsAppLink(model, ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }
        catch (Exception ex)
        {
            // Any exception type, not just expected failures, becomes a 400 whose body is the
            // exception message, so service messages reach the client.
            return BadRequest(new ClinicModel.MessageViewModel(ex.Message));
        }
    }

    [HttpGet]
    [ActionName("refreshWhatsAppQr")]
    [Route("refreshWhatsAppQr/{instanceId}")]
    [Authorization(PermissionTypeEnum.Insert)]
    public async Task<IActionResult> RefreshWhatsAppQr(string instanceId)
    {
        try
        {
            // instanceId is a string path segment, unlike the integer sender ids used elsewhere,
            // and is passed through unchanged.
            var result = await _smmSenderService.RefreshWhatsAppQr(instanceId, ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }
        catch (Exception ex)
        {
            return BadRequest(new ClinicModel.MessageViewModel(ex.Message));
        }
    }

    [HttpPost]
    [ActionName("checkWhatsAppLink")]
    [Authorization(PermissionTypeEnum.Insert)]
    public async Task<IActionResult> CheckWhatsAppLink(SmmWhatsAppLinkStatusModel model)
    {
        try
        {
            // Check and complete take the same status model; only the service method differs.
            var result = await _smmSenderService.CheckWhatsAppLink(model, ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }
        catch (Exception ex)
        {
            return BadRequest(new ClinicModel.MessageViewModel(ex.Message));
        }
    }

    [HttpPost]
    [ActionName("completeWhatsAppLink")]
    [Authorization(PermissionTypeEnum.Insert)]
    public async Task<IActionResult> CompleteWhatsAppLink(SmmWhatsAppLinkStatusModel model)
    {
        try
        {
            var result = await _smmSenderService.CompleteWhatsAppLink(model, ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }
        catch (Exception ex)
        {
            return BadRequest(new ClinicModel.MessageViewModel(ex.Message));
        }
    }

    /// <summary>
    /// Relinking needs the Update permission, while the first link needs Insert.
    /// </summary>
    [HttpPost]
    [ActionName("relinkWhatsApp")]
    [Authorization(PermissionTypeEnum.Update)]
    public async Task<IActionResult> RelinkWhatsApp(SmmWhatsAppRelinkModel model)
    {
        try
        {
            var result = await _smmSenderService.RelinkWhatsApp(model, ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }
        catch (Exception ex)
        {
            return BadRequest(new ClinicModel.MessageViewModel(ex.Message));
        }
    }

    [HttpPost]
    [ActionName("completeWhatsAppRelink")]
    [Authorization(PermissionTypeEnum.Update)]
    public async Task<IActionResult> CompleteWhatsAppRelink(SmmWhatsAppRelinkModel model)
    {
        try
        {
            // Takes the same relink model as RelinkWhatsApp.
            var result = await _smmSenderService.CompleteWhatsAppRelink(model, ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }
        catch (Exception ex)
        {
            return BadRequest(new ClinicModel.MessageViewModel(ex.Message));
        }
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.ViewDetails)]
    public async Task<IActionResult> Search(MarketingCampaignSearchModel model)
    {
        var result = await _service.Search(model, ClinicId, ClinicUserId);
        if (result == null)
            return BadRequest();
        return Ok(result);
    }

    [HttpGet]
    [Route("{id}")]
    [Authorization(PermissionTypeEnum.ViewDetails)]
    public async Task<IActionResult> GetById(int id)
    {
        // id comes from the {id} route segment; a null from the service gives 400 rather than 404.
        var result = await _service.GetById(id, ClinicId, ClinicUserId);
        if (result == null)
            return BadRequest();
        return Ok(result);
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.Insert)]
    public async Task<IActionResult> PreviewAudience(MarketingCampaignPreviewModel model)
    {
        try
        {
            var result = await _service.PreviewAudience(model, ClinicId, ClinicUserId);
            // Only this action wraps its result: the int from PreviewAudience goes into a
            // ResponseResult<int>. The action needs the Insert permission, like Launch.
            return Ok(new HealthyPlusModel.ResponseResult<int>(result));
        }
        catch (Exception ex)
        {
            return BadRequest(new ClinicModel.MessageViewModel(ex.Message));
        }
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.Insert)]
    public async Task<IActionResult> Launch(MarketingCampaignLaunchModel model)
    {
        try
        {
            // Launch combines both failure paths: a null result gives an empty 400, and an
            // exception gives a 400 with its message.
            var result = await _service.Launch(model, ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }
        catch (Exception ex)
        {
            return BadRequest(new ClinicModel.MessageViewModel(ex.Message));
        }
    }

    [HttpPost]
    [Route("{id}/pause")]
    [Authorization(PermissionTypeEnum.Update)]
    public async Task<IActionResult> Pause(int id)
    {
        // Pause, Resume and Cancel get a bool back: false gives an empty 400, and true is answered
        // with a literal true.
        var result = await _service.Pause(id, ClinicId, ClinicUserId);
        if (!result)
            return BadRequest();
        return Ok(true);
    }

    [HttpPost]
    [Route("{id}/resume")]
    [Authorization(PermissionTypeEnum.Update)]
    public async Task<IActionResult> Resume(int id)
    {
        var result = await _service.Resume(id, ClinicId, ClinicUserId);
        if (!result)
            return BadRequest();
        return Ok(true);
    }

    /// <summary>
    /// Cancelling is guarded by the Delete permission, not by Update as pause and resume are.
    /// </summary>
    [HttpPost]
    [Route("{id}/cancel")]
    [Authorization(PermissionTypeEnum.Delete)]
    public async Task<IActionResult> Cancel(int id)
    {
        var result = await _service.Cancel(id, ClinicId, ClinicUserId);
        if (!result)
            return BadRequest();
        return Ok(true);
    }

    [HttpPost]
    [Authorization(PermissionTypeEnum.ViewDetails)]
    public async Task<IActionResult> SearchMessages(MarketingCampaignMessageSearchModel model)
    {
        // Message search follows the same null-means-400 rule as campaign search.
        var result = await _service.SearchMessages(model, ClinicId, ClinicUserId);
        if (result == null)
            return BadRequest();
        return Ok(result);
    }

    [HttpGet]
    [Route("{id}/logs")]
    [Authorization(PermissionTypeEnum.ViewDetails)]
    public async Task<IActionResult> GetLogs(int id)
    {
        // Reads the logs for the campaign id in the path; null from the service gives 400.
        var result = await _service.GetLogs(id, ClinicId, ClinicUserId);
        if (result == null)
            return BadRequest();
        return Ok(result);
    }

    [HttpGet]
    [ActionName("getBanners")]
    [Authorization(PermissionTypeEnum.ViewDetails)]
    public async Task<IActionResult> GetBanners()
    {
        // The banner actions mirror the sender ones: null or false from the service becomes 400.
        var result = await _patientAppBannerService.GetAll(ClinicId, ClinicUserId);
        if (result == null)
            return BadRequest();
        return Ok(result);
    }

    [HttpPost]
    [ActionName("insertBanner")]
    [Authorization(PermissionTypeEnum.Insert)]
    public async Task<IActionResult> InsertBanner(PatientAppBannerViewModel model)
    {
        var result = await _patientAppBannerService.Insert(model, ClinicId, ClinicUserId);
        if (result == null)
            return BadRequest();
        return Ok(result);
    }

    [HttpPut]
    [ActionName("editBanner")]
    [Authorization(PermissionTypeEnum.Update)]
    public async Task<IActionResult> EditBanner(PatientAppBannerViewModel model)
    {
        var result = await _patientAppBannerService.Edit(model, ClinicId, ClinicUserId);
        if (result == null)
            return BadRequest();
        return Ok(result);
    }

    [HttpDelete]
    [ActionName("deleteBanner")]
    [Route("deleteBanner/{id}")]
    [Authorization(PermissionTypeEnum.Delete)]
    public async Task<IActionResult> DeleteBanner(int id)
    {
        // Unlike DeleteSmmSender, there is no try/catch and no message: a false result gives an
        // empty 400, and an exception propagates out of the action.
        var result = await _patientAppBannerService.Delete(id, ClinicId, ClinicUserId);
        if (!result)
            return BadRequest();
        return Ok(result);
    }
}
