using AutoMapper;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.PatientSection;
using Microsoft.EntityFrameworkCore;

namespace DraleTecCommonHelper.MedicalOperationSection;

public interface IMedicalOperationCommonHelper
{
    Task<MedicalOperation> Save(MedicalOperationViewModel model, bool insert, MedicalOperationTypeEnum type, int clinicId, string clinicUserId);
    void Own(MedicalOperationPage page, MedicalOperation operation, string clinicUserId);
    Task<bool> Delete(int id, MedicalOperationTypeEnum type, int clinicId);
}

/// <summary>
/// Keeps the medical operation behind every record page: the patient and operation record it names
/// must be the clinic's, and its type is the page's.
/// </summary>
public class MedicalOperationCommonHelper(ClinicDbContext db, IMapper mapper) : IMedicalOperationCommonHelper
{
    private Task<MedicalOperation> Find(int id, MedicalOperationTypeEnum type, int clinicId)
    {
        return db.Set<MedicalOperation>().FirstOrDefaultAsync(m => m.MedicalOperationId == id && m.ClinicId == clinicId && m.MedicalOperationTypeId == (int)type);
    }

    public async Task<MedicalOperation> Save(MedicalOperationViewModel model, bool insert, MedicalOperationTypeEnum type, int clinicId, string clinicUserId)
    {
        if (model == null || !await db.Set<Patient>().AnyAsync(p => p.PatientId == model.PatientId && p.ClinicId == clinicId)
            || model.OperationRecordId != null && !await db.Set<OperationRecord>().AnyAsync(r => r.OperationRecordId == model.OperationRecordId && r.ClinicId == clinicId && r.PatientId == model.PatientId))
            return null;
        var operation = insert ? new MedicalOperation { ClinicId = clinicId, CreatedId = clinicUserId, CreatedDate = DateTime.Now } : await Find(model.MedicalOperationId, type, clinicId);
        if (operation == null)
            return null;
        if (insert)
            model.MedicalOperationId = 0;
        else
        {
            operation.ModifiedId = clinicUserId;
            operation.ModifiedDate = DateTime.Now;
        }
        mapper.Map(model, operation);
        operation.MedicalOperationTypeId = (int)type;
        if (insert)
            db.Add(operation);
        return operation;
    }

    public void Own(MedicalOperationPage page, MedicalOperation operation, string clinicUserId)
    {
        page.MedicalOperation = operation;
        page.ClinicId = operation.ClinicId;
        page.ClinicBranchId = operation.ClinicBranchId;
        if (page.CreatedId == null)
        {
            page.CreatedId = clinicUserId;
            page.CreatedDate = DateTime.Now;
        }
        else
        {
            page.ModifiedId = clinicUserId;
            page.ModifiedDate = DateTime.Now;
        }
    }

    public async Task<bool> Delete(int id, MedicalOperationTypeEnum type, int clinicId)
    {
        var operation = await Find(id, type, clinicId);
        if (operation == null)
            return false;
        db.Remove(operation);
        await db.SaveChangesAsync();
        return true;
    }
}
