/*
 * Exposes bundle endpoints on top of the generic business controller. Each action forwards its
 * input, together with the inherited ClinicId and ClinicUserId, to the bundle service. It then
 * maps the reply to an HTTP result: 400 when the service signals failure, and 200 with the payload
 * otherwise.
 */
using ClinicModel.BundleSection;
using ClinicService.BundleSection;
using ClinicServer.Middlewares;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.BundleSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.BundleSection;

public class BundleController : ApiBaseBusinessController<Bundle, BundleViewModel, IBundleService>
{
    public BundleController(IBundleService service)
    {
        // This fills the base class's ser field, so both the inherited actions and the actions
        // below depend on this injection.
        ser = service;
    }
    [HttpPost]
    [Authorization(PermissionTypeEnum.Search)]
    public async Task<IActionResult> Search(BundleSearchModel model)
    {
        var data = await ser.Search(model, ClinicId, ClinicUserId);
        if (data == null)
        {
            return BadRequest();
        }

        return Ok(data);
    }

    [HttpGet]
    public async Task<IActionResult> SearchByTerm(string term, string includeIds, bool topLevelOnly = false)
    {
        // includeIds reaches the service as a raw string. topLevelOnly is false when the query
        // omits it.
        var data = await ser.SearchByTerm(term, includeIds, topLevelOnly, ClinicId, ClinicUserId);
        if (data == null)
        {
            return BadRequest();
        }

        return Ok(data);
    }
    [HttpGet]
    [ActionName("RemoveLock")]
    [Route("{bundleId}")]
    [Authorization(PermissionTypeEnum.UpdateOffersPrice)]
    public virtual async Task<IActionResult> RemoveLock(int bundleId)
    {
        var data = await ser.RemoveLock(bundleId, ClinicId,ClinicUserId);
        // RemoveLock reports its outcome as a bool, so false rather than null means failure, and
        // on success the response body is just true.
        if (!data)
        {
            return BadRequest();
        }

        return Ok(data); 
    }
}
