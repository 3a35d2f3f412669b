/*
 * Serves a clinic's medical-rep visit settings. Settings loads the first row for the clinic or an
 * unsaved default, GetSettings maps it out, and SaveSettings validates the limits, copies the
 * model onto that row and inserts the row when it was the default.
 */
using AutoMapper;
using ClinicModel.MedicalRepSection;
using HealthyPlusModel;
using HealthyPlusModel.MedicalRepSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.MedicalRepSection
{
    public interface IMedicalRepVisitSettingsService
    {
        Task<MedicalRepVisitSettingsViewModel> GetSettings(int clinicId, string clinicUserId);
        Task<MedicalRepVisitSettingsViewModel> SaveSettings(MedicalRepVisitSettingsViewModel model, int clinicId, string clinicUserId);
    }

    public class MedicalRepVisitSettingsService(ClinicDbContext db, IMapper mapper) : IMedicalRepVisitSettingsService
    {
        /// <summary>The clinic's row, or the defaults while it has none.</summary>
        public static async Task<MedicalRepVisitSettings> Settings(ClinicDbContext db, int clinicId)
        {
            // The fallback keeps MedicalRepVisitSettingsId at 0 and is not added to the context,
            // which is how SaveSettings tells an insert from an update.
            return await db.Set<MedicalRepVisitSettings>().FirstOrDefaultAsync(s => s.ClinicId == clinicId)
                ?? new MedicalRepVisitSettings { ClinicId = clinicId };
        }

        public async Task<MedicalRepVisitSettingsViewModel> GetSettings(int clinicId, string clinicUserId)
        {
            return mapper.Map<MedicalRepVisitSettingsViewModel>(await Settings(db, clinicId));
        }

        public async Task<MedicalRepVisitSettingsViewModel> SaveSettings(MedicalRepVisitSettingsViewModel model, int clinicId, string clinicUserId)
        {
            // Visit duration must be positive, while the visit limits and advance-booking days may
            // be zero. Any failing value returns null with nothing saved.
            if (model.VisitDurationMinutes <= 0 || model.MaxVisitsPerDay < 0 || model.MaxVisitsPerWeek < 0
                || model.MaxVisitsPerMonth < 0 || model.MaxAdvanceBookingDays < 0)
                return null;
            var settings = await Settings(db, clinicId);
            // The loaded key is set aside and restored after mapping, so an id carried by the
            // model can't point the save at another row.
            var id = settings.MedicalRepVisitSettingsId;
            mapper.Map(model, settings);
            settings.MedicalRepVisitSettingsId = id;
            // Zero means the row came from the defaults, as on a clinic's first save, so it is
            // added and inserted. Otherwise the loaded row is updated.
            if (id == 0)
                db.Add(settings);
            await db.SaveChangesAsync();
            return mapper.Map<MedicalRepVisitSettingsViewModel>(settings);
        }
    }
}
