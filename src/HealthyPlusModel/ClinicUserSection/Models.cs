/*
 * Staff accounts with their permissions and refresh tokens. ClinicUserId is a string key, so Seed
 * fills it with a new Guid string before adding the user. Each permission row pairs one
 * PartTypeEnum with one PermissionTypeEnum. ClinicUserConfig has no ClinicUserConfigId, so the
 * context's reflection filter does not register it.
 */
using HealthyPlusCore.Enums.Table;

namespace HealthyPlusModel.ClinicUserSection
{
    public class ClinicUser
    {
        public string ClinicUserId { get; set; }
        public int ClinicId { get; set; }
        public string UserName { get; set; }
        public string PasswordHash { get; set; }
        public string Name { get; set; }
        public string PhotoPath { get; set; }
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
        public List<ClinicUserPermission> ClinicUserPermission { get; set; }
    }
    public class ClinicUserConfig { }
    public class ClinicUserPermission
    {
        public int ClinicUserPermissionId { get; set; }
        public string ClinicUserId { get; set; }
        public PartTypeEnum PartType { get; set; }
        public PermissionTypeEnum PermissionType { get; set; }
    }
    public class ClinicUserRefreshToken
    {
        public int ClinicUserRefreshTokenId { get; set; }
        public string ClinicUserId { get; set; }
        public ClinicUser ClinicUser { get; set; }
        public string RefreshToken { get; set; }
        public DateTime ExpiresUtc { get; set; }
    }
}
