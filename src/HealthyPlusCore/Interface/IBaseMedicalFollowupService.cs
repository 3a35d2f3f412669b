using AutoMapper;
using DraleTecCommonHelper.MedicalOperationSection;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusCore.Interface;

public interface IBaseMedicalFollowupService<TEntity, TVisit, TPage>
{
    Task<TPage> GetById(int id, int clinicId, string clinicUserId);
    Task<TPage> Insert(TPage model, int clinicId, string clinicUserId);
    Task<TPage> Edit(TPage model, int clinicId, string clinicUserId);
    Task<bool> Delete(int id, int clinicId, string clinicUserId);
}

/// <summary>
/// A record page of one medical operation type, addressed by its MedicalOperationId, with its
/// follow-up visits: a save adds visits without id, updates those with one and removes Followup_Deleted.
/// </summary>
public class BaseMedicalFollowupService<TEntity, TVisitEntity, TVisit, TPage>(ClinicDbContext db, IMapper mapper, IMedicalOperationCommonHelper helper, MedicalOperationTypeEnum type)
    : IBaseMedicalFollowupService<TEntity, TVisit, TPage>
    where TEntity : MedicalOperationPage, new()
    where TVisitEntity : MedicalOperationPage
    where TPage : MedicalOperationPageModel<TVisit>
{
    private static readonly string VisitKey = typeof(TVisitEntity).Name + "Id";

    protected virtual TPage ToPage(TEntity entity) => mapper.Map<TPage>(entity);

    protected virtual void ToEntity(TPage model, TEntity entity) => mapper.Map(model, entity);

    private IQueryable<TVisitEntity> Visits(int medicalOperationId)
    {
        return db.Set<TVisitEntity>().Where(v => v.MedicalOperationId == medicalOperationId).OrderBy(v => EF.Property<int>(v, VisitKey));
    }

    private static int Key(object visit) => (int)visit.GetType().GetProperty(VisitKey).GetValue(visit);

    public virtual async Task<TPage> GetById(int id, int clinicId, string clinicUserId)
    {
        var entity = await db.Set<TEntity>().Include(e => e.MedicalOperation).FirstOrDefaultAsync(e => e.MedicalOperationId == id && e.ClinicId == clinicId);
        if (entity == null)
            return null;
        var page = ToPage(entity);
        page.MedicalOperation = mapper.Map<MedicalOperationViewModel>(entity.MedicalOperation);
        page.Followup = mapper.Map<List<TVisit>>(await Visits(id).ToListAsync());
        return page;
    }

    public virtual Task<TPage> Insert(TPage model, int clinicId, string clinicUserId) => Save(model, true, clinicId, clinicUserId);

    public virtual Task<TPage> Edit(TPage model, int clinicId, string clinicUserId) => Save(model, false, clinicId, clinicUserId);

    private async Task<TPage> Save(TPage model, bool insert, int clinicId, string clinicUserId)
    {
        var operation = await helper.Save(model.MedicalOperation, insert, type, clinicId, clinicUserId);
        var entity = operation == null ? null : insert ? new TEntity() : await db.Set<TEntity>().FirstOrDefaultAsync(e => e.MedicalOperationId == operation.MedicalOperationId);
        if (entity == null)
            return null;
        ToEntity(model, entity);
        helper.Own(entity, operation, clinicUserId);
        if (insert)
            db.Add(entity);
        var visits = insert ? [] : await Visits(operation.MedicalOperationId).ToListAsync();
        db.RemoveRange(visits.Where(v => model.Followup_Deleted?.Contains(Key(v)) == true));
        foreach (var item in model.Followup ?? [])
        {
            var visit = Key(item) == 0 ? mapper.Map<TVisitEntity>(item) : visits.FirstOrDefault(v => Key(v) == Key(item));
            if (visit == null)
                return null;
            mapper.Map(item, visit);
            helper.Own(visit, operation, clinicUserId);
            if (Key(item) == 0)
                db.Add(visit);
        }
        try
        {
            await db.SaveChangesAsync();
        }
        catch (DbUpdateException)
        {
            return null;
        }
        return await GetById(operation.MedicalOperationId, clinicId, clinicUserId);
    }

    public virtual Task<bool> Delete(int id, int clinicId, string clinicUserId) => helper.Delete(id, type, clinicId);
}
