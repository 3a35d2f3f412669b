/*
 * Login exchanges. TokenRequest marks both fields [Required], so model validation rejects a login
 * that lacks either; the other two carry a refresh token and the outcome.
 */
using System.ComponentModel.DataAnnotations;

namespace HealthyPlusCore.Models.Security
{
    public class RefreshTokenRequest
    {
        public string RefreshToken { get; set; }
    }
    public class TokenRequest
    {
        [Required]
        public string UserName { get; set; }
        [Required]
        public string Password { get; set; }
    }
    public class AuthModel
    {
        public bool IsAuthenticated { get; set; }
        public string AccessToken { get; set; }
        public string Message { get; set; }
    }
}
