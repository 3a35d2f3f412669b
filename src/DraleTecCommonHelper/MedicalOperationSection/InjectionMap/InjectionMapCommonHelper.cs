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
/// Marks and zones of a medical operation of the clinic; a save replaces the operation's previous
/// ones and is refused for an unknown zone.
/// </summary>
public class InjectionMapCommonHelper(ClinicDbContext db, IMapper mapper) : IInjectionMapCommonHelper
{
    private Task<bool> Exists(int medicalOperationId, int clinicId)
    {
        return db.Set<MedicalOperation>().AnyAsync(m => m.MedicalOperationId == medicalOperationId && m.ClinicId == clinicId);
    }

    private async Task<bool> ZonesExist(List<int> ids)
    {
        ids = ids.Distinct().ToList();
        return await db.Set<BodyZone>().CountAsync(z => ids.Contains(z.BodyZoneId)) == ids.Count;
    }

    private IQueryable<PatientInjectionMark> Marks(int clinicId)
    {
        return db.Set<PatientInjectionMark>().Where(m => m.ClinicId == clinicId).OrderByDescending(m => m.CreatedDate).ThenBy(m => m.PatientInjectionMarkId);
    }

    public async Task<List<BodyZoneViewModel>> GetAllZones()
    {
        return mapper.Map<List<BodyZoneViewModel>>(await db.Set<BodyZone>().OrderBy(z => z.BodyZoneId).ToListAsync());
    }

    public async Task<List<PatientInjectionMarkViewModel>> GetMarksByPatient(PatientInjectionMarkSearchModel model, int clinicId)
    {
        return mapper.Map<List<PatientInjectionMarkViewModel>>(await Marks(clinicId)
            .Where(m => m.MedicalOperation.PatientId == model.PatientId && (model.BodyZoneId == null || m.BodyZoneId == model.BodyZoneId)).ToListAsync());
    }

    public async Task<List<PatientInjectionMarkViewModel>> GetMarksByMedicalOperation(int medicalOperationId, int clinicId)
    {
        if (!await Exists(medicalOperationId, clinicId))
            return null;
        return mapper.Map<List<PatientInjectionMarkViewModel>>(await Marks(clinicId).Where(m => m.MedicalOperationId == medicalOperationId).ToListAsync());
    }

    public async Task<bool> SaveMarksForMedicalOperation(SavePatientInjectionMarksModel model, int clinicId, string clinicUserId, UserTypeEnum userType)
    {
        var marks = model.Marks ?? [];
        if (!await Exists(model.MedicalOperationId, clinicId) || !await ZonesExist(marks.Select(m => m.BodyZoneId).ToList()))
            return false;
        db.RemoveRange(db.Set<PatientInjectionMark>().Where(m => m.MedicalOperationId == model.MedicalOperationId));
        foreach (var mark in mapper.Map<List<PatientInjectionMark>>(marks))
        {
            mark.MedicalOperationId = model.MedicalOperationId;
            mark.ClinicId = clinicId;
            mark.CreatedId = clinicUserId;
            mark.CreatedUserType = userType;
            mark.CreatedDate = DateTime.Now;
            db.Add(mark);
        }
        await db.SaveChangesAsync();
        return true;
    }

    public async Task<List<BodyZoneViewModel>> GetDietZones(int medicalOperationId, int clinicId)
    {
        if (!await Exists(medicalOperationId, clinicId))
            return null;
        return mapper.Map<List<BodyZoneViewModel>>(await db.Set<DietHistoryBodyZone>().Where(z => z.MedicalOperationId == medicalOperationId)
            .OrderBy(z => z.BodyZoneId).Select(z => z.BodyZone).ToListAsync());
    }

    public async Task<bool> SaveDietZones(SaveDietHistoryBodyZonesModel model, int clinicId)
    {
        var ids = (model.BodyZoneIds ?? []).Distinct().ToList();
        if (!await Exists(model.MedicalOperationId, clinicId) || !await ZonesExist(ids))
            return false;
        db.RemoveRange(db.Set<DietHistoryBodyZone>().Where(z => z.MedicalOperationId == model.MedicalOperationId));
        db.AddRange(ids.Select(id => new DietHistoryBodyZone { ClinicId = clinicId, MedicalOperationId = model.MedicalOperationId, BodyZoneId = id }));
        await db.SaveChangesAsync();
        return true;
    }
}
