/*
 * Generic services for medical record pages. Each page entity hangs off one MedicalOperation row
 * and is addressed by that operation's id. BaseMedicalPageService reads pages with their operation
 * and validates the patient and any operation record against the clinic. On save it maps the
 * client's operation and page onto entities and stamps ownership and audit fields. It then calls
 * the SaveVisits hook and saves everything in one TrySaveChangesAsync. BaseMedicalFollowupService
 * fills the two hooks: Load attaches the operation's visits and the patient's files to each page
 * read, and SaveVisits adds, updates and deletes visits in the same save as the page. After a
 * successful save the page is read back through GetById.
 */
using AutoMapper;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusCore.Models.PatientSection;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.PatientSection;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusCore.Interface;

/// <summary>
/// Every lookup and write in this contract is keyed by the MedicalOperationId, not by the page's
/// own key.
/// </summary>
public interface IBaseMedicalFollowupService<TEntity, TVisit, TPage>
{
    Task<TPage> GetById(int id, int clinicId, string clinicUserId);
    Task<TPage> Insert(TPage model, int clinicId, string clinicUserId);
    Task<TPage> Edit(TPage model, int clinicId, string clinicUserId);
    Task<bool> Delete(int id, int clinicId, string clinicUserId);
}

/// <summary>
/// A record page of one medical operation type, addressed by its MedicalOperationId. A save keeps
/// the medical operation with it, whose patient and operation record must be the clinic's.
/// </summary>
public class BaseMedicalPageService<TEntity, TVisit, TPage>(ClinicDbContext db, IMapper mapper, MedicalOperationTypeEnum type)
    : IBaseMedicalFollowupService<TEntity, TVisit, TPage>
    where TEntity : MedicalOperationPage, new()
    where TPage : MedicalOperationPageModel
{
    protected readonly ClinicDbContext db = db;
    protected readonly IMapper mapper = mapper;

    /// <summary>
    /// The mapping hooks are virtual so that a page type with extra parts can map them itself.
    /// </summary>
    protected virtual TPage ToPage(TEntity entity) => mapper.Map<TPage>(entity);

    protected virtual void ToEntity(TPage model, TEntity entity) => mapper.Map(model, entity);

    /// <summary>
    /// Runs for each page after it is mapped and after its MedicalOperation has been set, so an
    /// override can rely on that operation being present.
    /// </summary>
    protected virtual Task Load(TPage page) => Task.CompletedTask;

    /// <summary>
    /// Runs before the single save. Returning false makes Save return null without saving.
    /// </summary>
    protected virtual Task<bool> SaveVisits(TPage model, MedicalOperation operation, bool insert, string clinicUserId) => Task.FromResult(true);

    /// <summary>
    /// The operation is loaded with each page because Read, Save and Delete all use it. The clinic
    /// filter is on the page's own ClinicId.
    /// </summary>
    protected IQueryable<TEntity> Pages(int clinicId) => db.Set<TEntity>().Include(e => e.MedicalOperation).Where(e => e.ClinicId == clinicId);

    protected async Task<List<TPage>> Read(IQueryable<TEntity> query)
    {
        var pages = new List<TPage>();
        foreach (var entity in await query.ToListAsync())
        {
            var page = ToPage(entity);
            page.MedicalOperation = mapper.Map<MedicalOperationViewModel>(entity.MedicalOperation);
            await Load(page);
            pages.Add(page);
        }
        return pages;
    }

    /// <summary>
    /// The page takes its clinic and branch from its operation. A null CreatedId marks a new row,
    /// which gets the creation stamp; any other row gets the modification stamp.
    /// </summary>
    protected static void Own(MedicalOperationPage page, MedicalOperation operation, string clinicUserId)
    {
        page.MedicalOperation = operation;
        page.ClinicId = operation.ClinicId;
        page.ClinicBranchId = operation.ClinicBranchId;
        if (page.CreatedId == null)
            (page.CreatedId, page.CreatedDate) = (clinicUserId, DateTime.Now);
        else
            (page.ModifiedId, page.ModifiedDate) = (clinicUserId, DateTime.Now);
    }

    /// <summary>
    /// Null when this clinic has no page for that operation id.
    /// </summary>
    public virtual async Task<TPage> GetById(int id, int clinicId, string clinicUserId) => (await Read(Pages(clinicId).Where(e => e.MedicalOperationId == id))).FirstOrDefault();

    public virtual Task<TPage> Insert(TPage model, int clinicId, string clinicUserId) => Save(model, true, clinicId, clinicUserId);

    public virtual Task<TPage> Edit(TPage model, int clinicId, string clinicUserId) => Save(model, false, clinicId, clinicUserId);

    private async Task<TPage> Save(TPage model, bool insert, int clinicId, string clinicUserId)
    {
        var vm = model.MedicalOperation;
        // The patient must belong to the clinic. An operation record, if given, must belong to the
        // same clinic and the same patient, otherwise the save is refused with null.
        if (!await db.Set<Patient>().AnyAsync(p => p.PatientId == vm.PatientId && p.ClinicId == clinicId)
            || vm.OperationRecordId != null && !await db.Set<OperationRecord>().AnyAsync(r => r.OperationRecordId == vm.OperationRecordId && r.ClinicId == clinicId && r.PatientId == vm.PatientId))
            return null;
        // An insert builds a new page and operation that already carry the clinic and creation
        // stamp. An edit loads the existing page by the client's operation id within this clinic.
        var entity = insert ? new TEntity { MedicalOperation = new MedicalOperation { ClinicId = clinicId, CreatedId = clinicUserId, CreatedDate = DateTime.Now } }
            : await Pages(clinicId).FirstOrDefaultAsync(e => e.MedicalOperationId == vm.MedicalOperationId);
        if (entity == null)
            return null;
        var operation = entity.MedicalOperation;
        if (insert)
            vm.MedicalOperationId = 0;
        else
            (operation.ModifiedId, operation.ModifiedDate) = (clinicUserId, DateTime.Now);
        mapper.Map(vm, operation);
        // The type comes from the service's constructor argument, not from the client, so a page
        // cannot be saved under another type.
        operation.MedicalOperationTypeId = (int)type;
        ToEntity(model, entity);
        // Own runs after the page mapping, so the page's clinic, branch and stamps cannot be set
        // from the client's data.
        Own(entity, operation, clinicUserId);
        if (insert)
            db.Add(entity);
        // Visits are only queued by SaveVisits. They are written in the same save as the page and
        // operation, and a failure in either returns null.
        if (!await SaveVisits(model, operation, insert, clinicUserId) || !await db.TrySaveChangesAsync())
            return null;
        // The page is read back so that the result carries the generated ids and the data added by
        // Load.
        return await GetById(operation.MedicalOperationId, clinicId, clinicUserId);
    }

    public virtual async Task<bool> Delete(int id, int clinicId, string clinicUserId)
    {
        var entity = await Pages(clinicId).FirstOrDefaultAsync(e => e.MedicalOperationId == id);
        if (entity == null)
            return false;
        // The page's MedicalOperation row is removed, not the page entity. The result is true once
        // SaveChangesAsync returns; a failed save throws rather than returning false.
        db.Remove(entity.MedicalOperation);
        await db.SaveChangesAsync();
        return true;
    }
}

/// <summary>
/// A record page with follow-up visits: a save adds visits without id, updates the page's own ones
/// and removes those in Followup_Deleted.
/// </summary>
public class BaseMedicalFollowupService<TEntity, TVisitEntity, TVisit, TPage>(ClinicDbContext db, IMapper mapper, MedicalOperationTypeEnum type)
    : BaseMedicalPageService<TEntity, TVisit, TPage>(db, mapper, type)
    where TEntity : MedicalOperationPage, new()
    where TVisitEntity : MedicalOperationPage
    where TPage : MedicalOperationPageModel<TVisit>
{
    /// <summary>
    /// The visit key name is built from the visit entity type name. Key reads a property with this
    /// name from both visit entities and visit view models, so both types must have an int property
    /// of that name.
    /// </summary>
    private static readonly string VisitKey = typeof(TVisitEntity).Name + "Id";

    private static int Key(object visit) => (int)visit.GetType().GetProperty(VisitKey).GetValue(visit);

    /// <summary>
    /// An operation's visits are read in ascending key order.
    /// </summary>
    private Task<List<TVisitEntity>> Visits(int medicalOperationId) =>
        db.Set<TVisitEntity>().Where(v => v.MedicalOperationId == medicalOperationId).OrderBy(v => EF.Property<int>(v, VisitKey)).ToListAsync();

    protected override async Task Load(TPage page)
    {
        page.Followup = mapper.Map<List<TVisit>>(await Visits(page.MedicalOperation.MedicalOperationId));
        // Files are matched by the page's patient, so every page of one patient shows the same
        // files.
        page.PatientFiles = mapper.Map<List<PatientFileViewModel>>(await db.Set<PatientFile>().Where(f => f.PatientId == page.MedicalOperation.PatientId).ToListAsync());
    }

    protected override async Task<bool> SaveVisits(TPage model, MedicalOperation operation, bool insert, string clinicUserId)
    {
        // A new page has no stored visits, so on insert every incoming item must have key 0.
        var visits = insert ? [] : await Visits(operation.MedicalOperationId);
        // Only the page's own visits can be deleted this way. Listed ids that belong to other
        // operations match nothing and are ignored.
        db.RemoveRange(visits.Where(v => model.Followup_Deleted?.Contains(Key(v)) == true));
        foreach (var item in model.Followup ?? [])
        {
            // Key 0 means a new visit. Any other key must be one of this operation's visits. For
            // example, an item with id 42 that is not among them gives null, and the whole save
            // returns false.
            var visit = Key(item) == 0 ? mapper.Map<TVisitEntity>(item) : visits.FirstOrDefault(v => Key(v) == Key(item));
            if (visit == null)
                return false;
            mapper.Map(item, visit);
            // A visit without CreatedId gets the creation stamp, and the others get the
            // modification stamp. All visits take the operation's clinic and branch.
            Own(visit, operation, clinicUserId);
            if (Key(item) == 0)
                db.Add(visit);
        }
        return true;
    }
}
