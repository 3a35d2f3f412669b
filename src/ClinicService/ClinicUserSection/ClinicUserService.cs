/*
 * Handles operations on clinic users: permission checks, refresh-token lookup and removal,
 * password changes, photo uploads and search by name. Lookups for a single user go through
 * FindUser, which is scoped to the clinic and skips deleted users. Permission checks also require
 * the user to be active.
 */
using AutoMapper;
using ClinicModel.ClinicUserSection;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel;
using HealthyPlusModel.ClinicUserSection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.ClinicUserSection
{
    public interface IClinicUserService
    {
        Task<bool> CheckPermission(string clinicUserId, int clinicId, PartTypeEnum partType, PermissionTypeEnum permissionType);
        Task<ClinicUserRefreshToken> GetRefreshToken(string refreshToken);
        Task RemoveRefreshToken(string refreshToken);
        Task<int> ChangePassword(ChangePassword model, int clinicId, string clinicUserId);
        Task<bool> UpdatePhoto(UpdateUserPhotoModel model, int clinicId, string clinicUserId);
        Task<List<ClinicUserViewModel>> SearchByTerm(string term, string includeIds, int clinicId);
    }

    public class ClinicUserService(ClinicDbContext db, IMapper mapper, IFileHelper fileHelper) : IClinicUserService
    {
        public Task<bool> CheckPermission(string clinicUserId, int clinicId, PartTypeEnum partType, PermissionTypeEnum permissionType)
        {
            // True only when a matching permission row exists and the user belongs to the clinic,
            // is active and is not deleted. The user test runs as a subquery inside the same
            // database query.
            return db.Set<ClinicUserPermission>().AnyAsync(p => p.ClinicUserId == clinicUserId && p.PartType == partType && p.PermissionType == permissionType
                && db.Set<ClinicUser>().Any(u => u.ClinicUserId == clinicUserId && u.ClinicId == clinicId && u.IsActive && !u.IsDeleted));
        }

        public Task<ClinicUserRefreshToken> GetRefreshToken(string refreshToken)
        {
            // Loads the owning user with the token. Expiry and the user's state are not checked
            // here.
            return db.Set<ClinicUserRefreshToken>().Include(t => t.ClinicUser).FirstOrDefaultAsync(t => t.RefreshToken == refreshToken);
        }

        public async Task RemoveRefreshToken(string refreshToken)
        {
            // Deletes by token value in the database. An unknown token deletes nothing and raises
            // no error.
            await db.Set<ClinicUserRefreshToken>().Where(t => t.RefreshToken == refreshToken).ExecuteDeleteAsync();
        }

        /// <summary>
        /// Returns -1 when the user is not found, -2 when the old password does not verify, and
        /// otherwise the number of rows saved.
        /// </summary>
        public async Task<int> ChangePassword(ChangePassword model, int clinicId, string clinicUserId)
        {
            var user = await FindUser(clinicId, clinicUserId);
            if (user == null)
                return -1;
            var hasher = new PasswordHasher<ClinicUser>();
            if (hasher.VerifyHashedPassword(user, user.PasswordHash, model.OldPassword) == PasswordVerificationResult.Failed)
                return -2;
            // HashPassword uses a new random salt on each call, so the same password gives a
            // different hash each time.
            user.PasswordHash = hasher.HashPassword(user, model.NewPassword);
            return await db.SaveChangesAsync();
        }

        public async Task<bool> UpdatePhoto(UpdateUserPhotoModel model, int clinicId, string clinicUserId)
        {
            var user = await FindUser(clinicId, clinicUserId);
            if (user == null || model.Photo == null)
                return false;
            // The photo is wrapped in a one-file collection for the upload helper, and the
            // returned path replaces the stored one.
            user.PhotoPath = await fileHelper.UploadFile("ClinicUser", new FormFileCollection { model.Photo });
            await db.SaveChangesAsync();
            return true;
        }

        public async Task<List<ClinicUserViewModel>> SearchByTerm(string term, string includeIds, int clinicId)
        {
            // includeIds is a comma-separated list of user ids; null gives no ids, and empty
            // entries are dropped. Entries are not trimmed, so a space after a comma stops that id
            // from matching.
            var ids = (includeIds ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
            // Unlike the bundle search, a null term matches no names, so only the listed ids are
            // returned.
            var users = await db.Set<ClinicUser>()
                .Where(u => u.ClinicId == clinicId && !u.IsDeleted && ((term != null && u.Name.Contains(term)) || ids.Contains(u.ClinicUserId)))
                .ToListAsync();
            return mapper.Map<List<ClinicUserViewModel>>(users);
        }

        private Task<ClinicUser> FindUser(int clinicId, string clinicUserId)
        {
            // Shared by ChangePassword and UpdatePhoto. It ignores the active flag, so inactive
            // users can still change their password and photo.
            return db.Set<ClinicUser>().FirstOrDefaultAsync(u => u.ClinicUserId == clinicUserId && u.ClinicId == clinicId && !u.IsDeleted);
        }
    }
}
