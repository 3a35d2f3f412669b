using AutoMapper;
using ClinicModel.MedicalOperationSection.CosmeticSection;
using DraleTecCommonHelper.MedicalOperationSection;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusCore.Models.MedicalOperationSection.CosmeticSection;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection.CosmeticSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.MedicalOperationSection.CosmeticSection;

public interface IMP_LaserService
{
    Task<MP_LaserPageModel> View(int id, int clinicId, string clinicUserId);
    Task<MP_LaserPageModel> GetById(int id, int clinicId, string clinicUserId);
    Task<List<MP_LaserPageModel>> GetByPatientId(int patientId, int clinicId, string clinicUserId);
    Task<MP_LaserPageModel> Insert(MP_LaserPageModel model, int clinicId, string clinicUserId);
    Task<MP_LaserPageModel> Edit(MP_LaserPageModel model, int clinicId, string clinicUserId);
    Task<bool> Delete(int id, int clinicId, string clinicUserId);
}

/// <summary>
/// One laser session per medical operation, addressed by its MedicalOperationId.
/// </summary>
public class MP_LaserService(ClinicDbContext db, IMapper mapper, IMedicalOperationCommonHelper helper) : IMP_LaserService
{
    private async Task<List<MP_LaserPageModel>> Pages(int clinicId, Func<IQueryable<MP_Laser>, IQueryable<MP_Laser>> filter)
    {
        var lasers = await filter(db.Set<MP_Laser>().Include(l => l.MedicalOperation).Where(l => l.ClinicId == clinicId)).ToListAsync();
        return lasers.Select(l => new MP_LaserPageModel { MedicalOperation = mapper.Map<MedicalOperationViewModel>(l.MedicalOperation), Laser = mapper.Map<MP_LaserViewModel>(l) }).ToList();
    }

    public Task<MP_LaserPageModel> View(int id, int clinicId, string clinicUserId) => GetById(id, clinicId, clinicUserId);

    public async Task<MP_LaserPageModel> GetById(int id, int clinicId, string clinicUserId)
    {
        return (await Pages(clinicId, q => q.Where(l => l.MedicalOperationId == id))).FirstOrDefault();
    }

    public Task<List<MP_LaserPageModel>> GetByPatientId(int patientId, int clinicId, string clinicUserId)
    {
        return Pages(clinicId, q => q.Where(l => l.MedicalOperation.PatientId == patientId).OrderByDescending(l => l.MedicalOperation.Date));
    }

    public Task<MP_LaserPageModel> Insert(MP_LaserPageModel model, int clinicId, string clinicUserId) => Save(model, true, clinicId, clinicUserId);

    public Task<MP_LaserPageModel> Edit(MP_LaserPageModel model, int clinicId, string clinicUserId) => Save(model, false, clinicId, clinicUserId);

    private async Task<MP_LaserPageModel> Save(MP_LaserPageModel model, bool insert, int clinicId, string clinicUserId)
    {
        var operation = await helper.Save(model.MedicalOperation, insert, MedicalOperationTypeEnum.Laser, clinicId, clinicUserId);
        var laser = operation == null ? null : insert ? new MP_Laser() : await db.Set<MP_Laser>().FirstOrDefaultAsync(l => l.MedicalOperationId == operation.MedicalOperationId);
        if (laser == null)
            return null;
        mapper.Map(model.Laser ?? new(), laser);
        helper.Own(laser, operation, clinicUserId);
        if (insert)
            db.Add(laser);
        await db.SaveChangesAsync();
        return await GetById(operation.MedicalOperationId, clinicId, clinicUserId);
    }

    public Task<bool> Delete(int id, int clinicId, string clinicUserId) => helper.Delete(id, MedicalOperationTypeEnum.Laser, clinicId);
}
