/*
 * Handles actions for the signed-in clinic user: changing the password, updating the profile photo
 * and searching by term. Each action passes the base controller's ClinicId and ClinicUserId to the
 * user service, so the work applies to the caller's own clinic and account.
 */
using ClinicModel.ClinicUserSection;
using ClinicServer.Middlewares;
using ClinicService.ClinicUserSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models.Security;
using HealthyPlusModel.ClinicUserSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.ClinicUserSection
{
    public class ClinicUserController : ApiBaseController
    {
        private IClinicUserService userService;

        public ClinicUserController(IClinicUserService clinicUserService)
        {
            userService = clinicUserService;
        }
        [HttpPost]
        public async Task<IActionResult> ChangePassword(ChangePassword model)
        {
            var res = await userService.ChangePassword(model, ClinicId, ClinicUserId);
            // The service reports failure as -1 or -2, and both become a 400 response. Any other
            // return value, including other negatives, is treated as success.
            if (res == -2 || res == -1)
                return BadRequest(Unauthorized());
            return Ok();
        }

        [HttpPost]
        [Produces("application/json")]
        [DisableRequestSizeLimit]
        public virtual async Task<IActionResult> UpdatePhoto(UpdateUserPhotoModel model)
        {
            var result = await userService.UpdatePhoto(model, ClinicId, ClinicUserId);
            if (result)
                return Ok("Image updated successfully.");
            else
                return BadRequest("Failed to update image.");
        }

        [HttpGet]
        public async Task<IActionResult> SearchByTerm(string term, string includeIds)
        {
            var result = await userService.SearchByTerm(term, includeIds, ClinicId);
            // Only a null result becomes a 400, so an empty collection is still returned with 200.
            if (result == null)
            {
                return BadRequest();
            }
            return Ok(result);
        }
    }
}
