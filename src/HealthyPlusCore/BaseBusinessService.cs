/*
 * Generic create, read, update and delete services over EF Core, driven by property names rather
 * than typed keys. BaseBusinessService finds rows through Query, which filters on the entity's
 * ClinicId, and matches the key through KeyName. Insert and Edit map the view model onto the
 * entity and then force the key, the clinic and the audit columns. They then save through
 * TrySaveChangesAsync and map the saved entity back, giving default when the save fails. Page and
 * Ids are helpers for derived services. BaseSystemLookupService reads shared lookup tables with no
 * clinic filter.
 */
using AutoMapper;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace HealthyPlusCore
{
    /// <summary>
    /// The clinicUserId argument is part of every member so that derived services can use it.
    /// </summary>
    public interface IBaseBusinessService<TEntity, TViewModel>
    {
        Task<List<TViewModel>> GetAll(int clinicId, string clinicUserId);
        Task<TViewModel> GetById(int id, int clinicId, string clinicUserId);
        Task<TViewModel> Insert(TViewModel model, int clinicId, string clinicUserId);
        Task<TViewModel> Edit(TViewModel model, int clinicId, string clinicUserId);
        Task<bool> Delete(int id, int clinicId, string clinicUserId);
    }

    public interface IBaseSystemLookupService<TEntity, TViewModel>
    {
        Task<List<TViewModel>> GetAll();
        Task<TViewModel> GetById(int id);
    }

    /// <summary>
    /// Generic EF service: every row is read and written within the caller's clinic, keyed by
    /// <c>&lt;Entity&gt;Id</c>, with the audit columns stamped when the entity has them.
    /// </summary>
    public class BaseBusinessService<TEntity, TViewModel> : IBaseBusinessService<TEntity, TViewModel> where TEntity : class
    {
        /// <summary>
        /// The key name is derived from the entity type name. For an entity type named Patient, the
        /// key is "PatientId". The entity, and for Edit the view model too, must expose an int
        /// property with this name.
        /// </summary>
        protected static readonly string KeyName = typeof(TEntity).Name + "Id";
        protected readonly ClinicDbContext db;
        protected readonly IMapper mapper;

        public BaseBusinessService(ClinicDbContext db, IMapper mapper)
        {
            this.db = db;
            this.mapper = mapper;
        }

        /// <summary>
        /// Virtual so that derived services can narrow or extend the base query. Find, GetAll and
        /// Delete all go through it, so they all honour any override.
        /// </summary>
        protected virtual IQueryable<TEntity> Query(int clinicId)
        {
            return db.Set<TEntity>().Where(e => EF.Property<int>(e, "ClinicId") == clinicId);
        }

        protected Task<TEntity> Find(int id, int clinicId)
        {
            // Returns null when the id exists only in another clinic, just as when it does not
            // exist.
            return Query(clinicId).FirstOrDefaultAsync(e => EF.Property<int>(e, KeyName) == id);
        }

        public virtual async Task<List<TViewModel>> GetAll(int clinicId, string clinicUserId)
        {
            return mapper.Map<List<TViewModel>>(await Query(clinicId).ToListAsync());
        }

        public virtual async Task<TViewModel> GetById(int id, int clinicId, string clinicUserId)
        {
            var entity = await Find(id, clinicId);
            // Gives default (null for reference view models) when no row matches in this clinic.
            return entity == null ? default : mapper.Map<TViewModel>(entity);
        }

        public virtual async Task<TViewModel> Insert(TViewModel model, int clinicId, string clinicUserId)
        {
            var entity = mapper.Map<TEntity>(model);
            var entry = db.Entry(entity);
            // The key is reset to 0 so that the client's id is ignored and the database generates
            // a new one.
            entry.Property(KeyName).CurrentValue = 0;
            // The clinic always comes from the caller, never from the model.
            entry.Property("ClinicId").CurrentValue = clinicId;
            Stamp(entry, "Created", clinicUserId);
            db.Add(entity);
            // The mapped result carries the generated key after a successful save. Default means
            // the save failed.
            return await db.TrySaveChangesAsync() ? mapper.Map<TViewModel>(entity) : default;
        }

        public virtual async Task<TViewModel> Edit(TViewModel model, int clinicId, string clinicUserId)
        {
            // The key is read from the view model by reflection. A view model without an int
            // property named KeyName makes this throw.
            var entity = await Find((int)typeof(TViewModel).GetProperty(KeyName).GetValue(model), clinicId);
            if (entity == null)
                return default;
            var entry = db.Entry(entity);
            // Copies the model onto the tracked entity. The lines below then undo the fields the
            // client must not change.
            mapper.Map(model, entity);
            // The clinic is forced back, so an edit cannot move a row to another clinic.
            entry.Property("ClinicId").CurrentValue = clinicId;
            // The creation stamp is restored from the values loaded from the database. Columns the
            // entity type lacks are skipped.
            foreach (var name in new[] { "CreatedId", "CreatedDate" })
            {
                if (entry.Metadata.FindProperty(name) != null)
                    entry.Property(name).CurrentValue = entry.Property(name).OriginalValue;
            }
            Stamp(entry, "Modified", clinicUserId);
            return await db.TrySaveChangesAsync() ? mapper.Map<TViewModel>(entity) : default;
        }

        /// <summary>
        /// False means no such row exists in this clinic. Otherwise the result of the save is
        /// returned.
        /// </summary>
        public virtual async Task<bool> Delete(int id, int clinicId, string clinicUserId)
        {
            var entity = await Find(id, clinicId);
            if (entity == null)
                return false;
            db.Remove(entity);
            return await db.TrySaveChangesAsync();
        }

        protected async Task<SearchResponseViewModel> Page(IQueryable<TEntity> query, BaseSearchModel model)
        {
            // Pages count from 1, and 0 or a negative page is treated as page 1. For example, page
            // 3 with RecordPerPage 20 skips 40 rows and takes 20.
            var page = Math.Max(model.Page, 1);
            var items = await query.Skip((page - 1) * model.RecordPerPage).Take(model.RecordPerPage).ToListAsync();
            // Total counts the whole filtered query, not just the rows on this page.
            return new SearchResponseViewModel { Data = mapper.Map<List<TViewModel>>(items), Total = await query.CountAsync() };
        }

        /// <summary>The ids of a comma-separated includeIds; null when one of them is not a number.</summary>
        protected static List<int> Ids(string includeIds)
        {
            // Empty parts and surrounding spaces are dropped. For example, "1, 2,,3" gives [1, 2,
            // 3], "1,a" gives null, and a null or empty string gives an empty list.
            var parts = (includeIds ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return parts.All(p => int.TryParse(p, out _)) ? parts.Select(int.Parse).ToList() : null;
        }

        /// <summary>
        /// Sets prefix+"Id" to the user and prefix+"Date" to the local time. Each column is set
        /// only if the entity type has it, so entities without audit columns are left alone.
        /// </summary>
        protected static void Stamp(EntityEntry entry, string prefix, string clinicUserId)
        {
            if (entry.Metadata.FindProperty(prefix + "Id") != null)
                entry.Property(prefix + "Id").CurrentValue = clinicUserId;
            if (entry.Metadata.FindProperty(prefix + "Date") != null)
                entry.Property(prefix + "Date").CurrentValue = DateTime.Now;
        }
    }

    /// <summary>
    /// Read-only access to shared lookup tables. Rows are not filtered by clinic.
    /// </summary>
    public class BaseSystemLookupService<TEntity, TViewModel> : IBaseSystemLookupService<TEntity, TViewModel> where TEntity : class
    {
        protected readonly ClinicDbContext db;
        protected readonly IMapper mapper;

        public BaseSystemLookupService(ClinicDbContext db, IMapper mapper)
        {
            this.db = db;
            this.mapper = mapper;
        }

        public async Task<List<TViewModel>> GetAll()
        {
            return mapper.Map<List<TViewModel>>(await db.Set<TEntity>().ToListAsync());
        }

        public async Task<TViewModel> GetById(int id)
        {
            // The key name is taken from the entity type name, as in KeyName above. A miss gives
            // default.
            var entity = await db.Set<TEntity>().FirstOrDefaultAsync(e => EF.Property<int>(e, typeof(TEntity).Name + "Id") == id);
            return entity == null ? default : mapper.Map<TViewModel>(entity);
        }
    }
}
