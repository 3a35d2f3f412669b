/*
 * Reads and replaces the injection marks and diet body zones tied to one medical operation of a
 * clinic, and lists the body zone lookup. Every read or save for one operation first runs Exists,
 * which confirms that the operation belongs to the calling clinic. Reads then give null for a
 * foreign or missing operation, and saves give false. A save maps the incoming items to entities
 * and fills in their ownership fields. Replace then deletes the operation's old rows and queues
 * the new ones in a single TrySaveChangesAsync call. The operation's earlier rows therefore go
 * only if the new rows are saved with them.
 */
using AutoMapper;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models.MedicalOperationSection.InjectionMap;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection;
using HealthyPlusModel.MedicalOperationSection.InjectionMap;
using Microsoft.EntityFrameworkCore;

namespace DraleTecCommonHelper.MedicalOperationSection.InjectionMap;

public interface IInjectionMapCommonHelper
{
    Task<List<BodyZoneViewModel>> GetAllZones();
    Task<List<PatientInjectionMarkViewModel>> GetMarksByPatient(PatientInjectionMarkSearchModel model, int clinicId);
    Task<List<PatientInjectionMarkViewModel>> GetMarksByMedicalOperation(int medicalOperationId, int clinicId);
    Task<bool> SaveMarksForMedicalOperation(SavePatientInjectionMarksModel model, int clinicId, string clinicUserId, UserTypeEnum userType);
    Task<List<BodyZoneViewModel>> GetDietZones(int medicalOperationId, int clinicId);
    Task<bool> SaveDietZones(SaveDietHistoryBodyZonesModel model, int clinicId);
}

/// <summary>
/// Injection marks and diet zones of a medical operation of the clinic; a save replaces the
/// operation's earlier ones and is refused for an unknown zone.
/// </summary>
public class InjectionMapCommonHelper(ClinicDbContext db, IMapper mapper) : IInjectionMapCommonHelper
{
    /// <summary>
    /// True only when the operation exists and its ClinicId matches, so an id from another clinic
    /// counts as missing.
    /// </summary>
    private Task<bool> Exists(int medicalOperationId, int clinicId)
    {
        return db.Set<MedicalOperation>().AnyAsync(m => m.MedicalOperationId == medicalOperationId && m.ClinicId == clinicId);
    }

    /// <summary>
    /// Generic so that marks and diet zones share one path. T must have an int property or shadow
    /// property called MedicalOperationId, because the delete filter reads it by name through
    /// EF.Property.
    /// </summary>
    private async Task<bool> Replace<T>(int medicalOperationId, IEnumerable<T> rows) where T : class
    {
        // The old rows are queued for deletion before the new ones are added. Both changes then go
        // out in the same save below, so an empty rows list simply clears the operation.
        db.RemoveRange(db.Set<T>().Where(r => EF.Property<int>(r, "MedicalOperationId") == medicalOperationId));
        db.AddRange(rows);
        return await db.TrySaveChangesAsync();
    }

    /// <summary>
    /// The clinic filter is applied before the caller's filter, so no caller can widen the result
    /// beyond its own clinic.
    /// </summary>
    private async Task<List<PatientInjectionMarkViewModel>> Marks(Func<IQueryable<PatientInjectionMark>, IQueryable<PatientInjectionMark>> filter, int clinicId)
    {
        // Newest marks come first. Marks with the same CreatedDate, such as those stamped in one
        // save, fall back to ascending id so the order stays stable.
        return mapper.Map<List<PatientInjectionMarkViewModel>>(await filter(db.Set<PatientInjectionMark>().Where(m => m.ClinicId == clinicId))
            .OrderByDescending(m => m.CreatedDate).ThenBy(m => m.PatientInjectionMarkId).ToListAsync());
    }

    /// <summary>
    /// Zones are global lookup rows and are not filtered by clinic. They are returned in id order.
    /// </summary>
    public async Task<List<BodyZoneViewModel>> GetAllZones()
    {
        return mapper.Map<List<BodyZoneViewModel>>(await db.Set<BodyZone>().OrderBy(z => z.BodyZoneId).ToListAsync());
    }

    public Task<List<PatientInjectionMarkViewModel>> GetMarksByPatient(PatientInjectionMarkSearchModel model, int clinicId)
    {
        // A null BodyZoneId means all zones. For example, PatientId 7 with BodyZoneId null returns
        // every mark on any operation of patient 7 in this clinic.
        return Marks(q => q.Where(m => m.MedicalOperation.PatientId == model.PatientId && (model.BodyZoneId == null || m.BodyZoneId == model.BodyZoneId)), clinicId);
    }

    public async Task<List<PatientInjectionMarkViewModel>> GetMarksByMedicalOperation(int medicalOperationId, int clinicId)
    {
        // Null here means the operation is unknown to this clinic. An empty list means it exists
        // but has no marks.
        return await Exists(medicalOperationId, clinicId) ? await Marks(q => q.Where(m => m.MedicalOperationId == medicalOperationId), clinicId) : null;
    }

    public async Task<bool> SaveMarksForMedicalOperation(SavePatientInjectionMarksModel model, int clinicId, string clinicUserId, UserTypeEnum userType)
    {
        // A null Marks list becomes empty, so saving it removes all of the operation's marks.
        var marks = mapper.Map<List<PatientInjectionMark>>(model.Marks ?? []);
        // The ownership and audit fields come from the arguments, not from the client. Any values
        // the mapper copied into them are overwritten.
        foreach (var mark in marks)
            (mark.MedicalOperationId, mark.ClinicId, mark.CreatedId, mark.CreatedUserType, mark.CreatedDate) = (model.MedicalOperationId, clinicId, clinicUserId, userType, DateTime.Now);
        // The && short-circuits, so Replace never runs, and nothing is deleted, when the operation
        // is not this clinic's.
        return await Exists(model.MedicalOperationId, clinicId) && await Replace(model.MedicalOperationId, marks);
    }

    public async Task<List<BodyZoneViewModel>> GetDietZones(int medicalOperationId, int clinicId)
    {
        // Selects each link row's BodyZone navigation, giving zone entities ordered by zone id.
        // Null means the operation is not this clinic's.
        return await Exists(medicalOperationId, clinicId) ? mapper.Map<List<BodyZoneViewModel>>(await db.Set<DietHistoryBodyZone>()
            .Where(z => z.MedicalOperationId == medicalOperationId).OrderBy(z => z.BodyZoneId).Select(z => z.BodyZone).ToListAsync()) : null;
    }

    public async Task<bool> SaveDietZones(SaveDietHistoryBodyZonesModel model, int clinicId)
    {
        // Distinct drops repeated ids, so [3, 3, 5] produces two rows, for zones 3 and 5. A null
        // list clears the operation's zones.
        var zones = (model.BodyZoneIds ?? []).Distinct().Select(id => new DietHistoryBodyZone { ClinicId = clinicId, MedicalOperationId = model.MedicalOperationId, BodyZoneId = id });
        return await Exists(model.MedicalOperationId, clinicId) && await Replace(model.MedicalOperationId, zones);
    }
}
