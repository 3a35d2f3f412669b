/*
 * Carries user account payloads: a password change, profile fields, and a photo upload taken as an
 * ASP.NET Core IFormFile.
 */
using Microsoft.AspNetCore.Http;

namespace ClinicModel.ClinicUserSection
{
    public class ChangePassword
    {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }
    public class ClinicUserConfigViewModel { }
    public class ClinicUserPermissionViewModel { }
    public class ClinicUserViewModel
    {
        public string ClinicUserId { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
        public string PhotoPath { get; set; }
    }
    public class RefreshTokenDto { }
    public class UpdateUserPhotoModel
    {
        /// <summary>
        /// Bound from a multipart form field; the file content is read through the IFormFile
        /// stream.
        /// </summary>
        public IFormFile Photo { get; set; }
    }
}
