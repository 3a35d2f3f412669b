/*
 * Entity Framework Core context for the whole clinic model. OnModelCreating registers entities by
 * reflection, and with no DbSet properties the code reaches tables through Set<T>(). A new model
 * class joins once it passes that filter. TrySaveChangesAsync turns a refused save into false for
 * callers, and Seed fills a database that has no clinic yet from the "Seed" configuration section.
 */
using System.Text.Json;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models.ClinicSection.ClinicConfig;
using HealthyPlusModel.BookingSection;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.ClinicUserSection;
using HealthyPlusModel.MedicalOperationSection;
using HealthyPlusModel.MedicalOperationSection.InjectionMap;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace HealthyPlusModel
{
    /// <summary>
    /// Holds every entity of the HealthyPlusModel namespaces that has a <c>&lt;Entity&gt;Id</c> key.
    /// </summary>
    public class ClinicDbContext(DbContextOptions<ClinicDbContext> options) : DbContext(options)
    {
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            foreach (var type in typeof(ClinicDbContext).Assembly.GetTypes())
            {
                // Keeps concrete classes in HealthyPlusModel namespaces that have a property named
                // after the type plus Id, which EF Core's key convention then takes as the key.
                // Booking qualifies through BookingId. ClinicUserConfig, which lacks
                // ClinicUserConfigId, and the abstract MedicalOperationPage are left out.
                if (type.IsClass && !type.IsAbstract && type.Namespace != null && type.Namespace.StartsWith("HealthyPlusModel")
                    && type.GetProperty(type.Name + "Id") != null)
                    modelBuilder.Entity(type);
            }
        }

        /// <summary>Saves the changes; false when the database refuses them, e.g. for an unknown or still used id.</summary>
        public async Task<bool> TrySaveChangesAsync()
        {
            // DbUpdateConcurrencyException derives from DbUpdateException, so a concurrency
            // conflict also returns false; any other exception still propagates to the caller.
            try
            {
                await SaveChangesAsync();
            }
            catch (DbUpdateException)
            {
                return false;
            }
            return true;
        }

        public void Seed(IConfiguration configuration)
        {
            // Any clinic row means seeding already ran, so the inserts below happen at most once
            // per database.
            if (Set<Clinic>().Any())
                return;
            var seed = configuration.GetSection("Seed");
            var clinic = new Clinic { Name = seed["ClinicName"] };
            Add(clinic);
            // Saved at once so the database-generated ClinicId is on the object before the branch
            // uses it; the next save does the same for ClinicBranchId, which the locker, stock and
            // room need.
            SaveChanges();
            var branch = new ClinicBranch { ClinicId = clinic.ClinicId, Name = seed["BranchName"] };
            Add(branch);
            SaveChanges();
            Add(new ClinicLocker { ClinicId = clinic.ClinicId, ClinicBranchId = branch.ClinicBranchId, Name = seed["LockerName"] });
            Add(new ClinicStock { ClinicId = clinic.ClinicId, ClinicBranchId = branch.ClinicBranchId, Name = seed["StockName"] });
            Add(new ClinicRoom { ClinicId = clinic.ClinicId, ClinicBranchId = branch.ClinicBranchId, Name = seed["RoomName"] });
            // The admin gets one permission row per pair of PartTypeEnum and PermissionTypeEnum
            // values; with 3 parts and 4 permission types that is 12 rows.
            var admin = new ClinicUser
            {
                ClinicUserId = Guid.NewGuid().ToString(),
                ClinicId = clinic.ClinicId,
                UserName = seed["AdminUserName"],
                Name = seed["AdminName"],
                IsActive = true,
                ClinicUserPermission = (from part in Enum.GetValues<PartTypeEnum>()
                                        from permission in Enum.GetValues<PermissionTypeEnum>()
                                        select new ClinicUserPermission { PartType = part, PermissionType = permission }).ToList()
            };
            admin.PasswordHash = new PasswordHasher<ClinicUser>().HashPassword(admin, seed["AdminPassword"]);
            Add(admin);
            // StorageProvider must be a member name or number of FileStorageProviderEnum, because
            // Enum.Parse throws on anything else.
            Add(new ClinicConfig
            {
                ClinicId = clinic.ClinicId,
                ConfigType = ClinicConfigTypeEnum.General,
                Value = JsonSerializer.Serialize(new GeneralConfig { StorageProvider = Enum.Parse<FileStorageProviderEnum>(seed["StorageProvider"]) })
            });
            // Each string in these three array sections becomes one lookup row; their ids come
            // from the database on the final save.
            AddRange(seed.GetSection("BookingStatuses").Get<string[]>().Select(name => new BookingStatus { Name = name }));
            AddRange(seed.GetSection("MedicalOperationTypes").Get<string[]>().Select(name => new MedicalOperationType { Name = name }));
            AddRange(seed.GetSection("BodyZones").Get<string[]>().Select(name => new BodyZone { Name = name }));
            SaveChanges();
        }
    }
}
