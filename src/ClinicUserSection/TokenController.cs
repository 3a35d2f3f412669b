/*
 * Issues, refreshes and revokes access tokens at the Token, Token/Refresh and Token/Logout routes.
 * A login request or a stored refresh token is checked first. The authentication service then
 * builds an auth model, and only its AccessToken is returned on success, or its Message on
 * failure.
 */
using ClinicService.ClinicUserSection;
using HealthyPlusCore.Models.Security;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.ClinicUserSection
{
    [Route("")]
    [ApiController]
    public class TokenController : ControllerBase
    {
        private IAuthenticateService authenticateService;
        private IClinicUserService userService;

        public TokenController(IAuthenticateService authService, IClinicUserService clinicUserSer)
        {
            authenticateService = authService;
            userService = clinicUserSer;
        }

        [HttpPost]
        [Route("Token")]
        public async Task<IActionResult> RequestToken(TokenRequest request)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            var authModel = await authenticateService.IsAuthenticated(request);
            if (authModel.IsAuthenticated)
            {
                return Ok(authModel.AccessToken);
            }
            return BadRequest(authModel.Message);
        }

        [HttpPost]
        [Route("Token/Refresh")]
        public async Task<IActionResult> RefreshToken(RefreshTokenRequest refreshToken)
        {
            // A missing or empty refresh token is rejected before any lookup is made.
            if (string.IsNullOrEmpty(refreshToken.RefreshToken))
            {
                return BadRequest();
            }

            // refresh Token
            var result = await userService.GetRefreshToken(refreshToken.RefreshToken);
            // Any one of five conditions ends the session with 400: no stored token, no linked
            // user, an expiry earlier than now in UTC, a deleted user or an inactive user.
            if (result == null || result.ClinicUser == null || result.ExpiresUtc < DateTime.UtcNow.ToUniversalTime() || result.ClinicUser.IsDeleted || !result.ClinicUser.IsActive)
            {
                return BadRequest("You have been automatically logged out for the time limit");
            }
            // This overload authenticates from the stored user record rather than from a login
            // request, so the new access token reflects the account as it is now.
            var authModel = await authenticateService.IsAuthenticated(result.ClinicUser);
            if (authModel.IsAuthenticated)
            {
                return Ok(authModel.AccessToken);
            }
            return BadRequest(authModel.Message);
        }

        [HttpPost]
        [Route("Token/Logout")]
        public async Task<IActionResult> Logout(RefreshTokenRequest refreshToken)
        {
            if (string.IsNullOrEmpty(refreshToken.RefreshToken))
            {
                return BadRequest();
            }
            // Logout returns 200 once removal completes, whether or not the token existed.
            await userService.RemoveRefreshToken(refreshToken.RefreshToken);
            return Ok();
        }
    }
}
