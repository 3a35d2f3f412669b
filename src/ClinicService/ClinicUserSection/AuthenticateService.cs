/*
 * Checks a user's credentials and issues a signed access token. The request overload checks the
 * name and password against the stored hash, then the active flag, and passes the user to the
 * second overload. That overload saves a fresh refresh-token row before building the JWT, so every
 * successful sign-in adds one row.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using HealthyPlusCore.Models.Security;
using HealthyPlusModel;
using HealthyPlusModel.ClinicUserSection;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;

namespace ClinicService.ClinicUserSection
{
    public interface IAuthenticateService
    {
        Task<AuthModel> IsAuthenticated(TokenRequest request);
        Task<AuthModel> IsAuthenticated(ClinicUser user);
    }

    /// <summary>
    /// Issues the access token. Each token carries a new refresh token in its "RefreshToken" claim,
    /// stored as a ClinicUserRefreshToken row, since the token endpoints answer the access token alone.
    /// </summary>
    public class AuthenticateService(ClinicDbContext db, IConfiguration configuration) : IAuthenticateService
    {
        public async Task<AuthModel> IsAuthenticated(TokenRequest request)
        {
            // Deleted users count as not found. A wrong name and a wrong password get the same
            // message.
            var user = await db.Set<ClinicUser>().FirstOrDefaultAsync(u => u.UserName == request.UserName && !u.IsDeleted);
            // Only Failed is rejected, so SuccessRehashNeeded also passes, and no rehash is
            // stored.
            if (user == null || new PasswordHasher<ClinicUser>().VerifyHashedPassword(user, user.PasswordHash, request.Password) == PasswordVerificationResult.Failed)
                return new AuthModel { Message = "Invalid user name or password" };
            // The active flag is checked after the password, so only someone who knows the
            // password sees this message.
            if (!user.IsActive)
                return new AuthModel { Message = "This user is not active" };
            return await IsAuthenticated(user);
        }

        public async Task<AuthModel> IsAuthenticated(ClinicUser user)
        {
            var jwt = configuration.GetSection("Jwt");
            // Thirty-two random bytes encode to a 44-character Base64 string. RefreshDays from the
            // Jwt section sets how long the token lives.
            var refreshToken = new ClinicUserRefreshToken
            {
                ClinicUserId = user.ClinicUserId,
                RefreshToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)),
                ExpiresUtc = DateTime.UtcNow.AddDays(jwt.GetValue<int>("RefreshDays"))
            };
            // The row is saved before the token is built, so a failed save means no token is
            // issued.
            db.Add(refreshToken);
            await db.SaveChangesAsync();
            var claims = new[]
            {
                new Claim(ClaimTypes.NameIdentifier, user.ClinicUserId),
                new Claim(ClaimTypes.Name, user.UserName),
                new Claim("ClinicId", user.ClinicId.ToString()),
                new Claim("RefreshToken", refreshToken.RefreshToken)
            };
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt["Key"]));
            // No issuer or audience is set; the token holds only the claims, the expiry from
            // AccessMinutes and the HMAC-SHA256 signature over the UTF-8 bytes of the Key setting.
            var token = new JwtSecurityToken(claims: claims, expires: DateTime.UtcNow.AddMinutes(jwt.GetValue<int>("AccessMinutes")),
                signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
            return new AuthModel { IsAuthenticated = true, AccessToken = new JwtSecurityTokenHandler().WriteToken(token) };
        }
    }
}
