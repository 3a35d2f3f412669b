/*
 * Manages a clinic's operations, together with the drugs listed under each one. The overridden
 * query loads those drugs for reads and paged searches. The search by term uses the plain base
 * query and returns a full list. Edits clear the drug ids before the base edit, and unlocking
 * clears the operation's lock flag.
 */
using AutoMapper;
using HealthyPlusCore;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.OperationSection;
using HealthyPlusModel;
using HealthyPlusModel.OperationSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.OperationSection
{
    public interface IOperationService : IBaseBusinessService<Operation, OperationViewModel>
    {
        Task<SearchResponseViewModel> Search(OperationSearchModel model, int clinicId, string clinicUserId);
        Task<List<OperationViewModel>> SearchByTerm(string term, string includeIds, int clinicId, string clinicUserId);
        Task<bool> RemoveLock(int operationId, int clinicId, string clinicUserId);
    }

    public class OperationService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<Operation, OperationViewModel>(db, mapper), IOperationService
    {
        protected override IQueryable<Operation> Query(int clinicId)
        {
            // Adds each operation's drugs to every query built on this override.
            return base.Query(clinicId).Include(o => o.OperationDrugs);
        }

        public override Task<OperationViewModel> Edit(OperationViewModel model, int clinicId, string clinicUserId)
        {
            // Zeroes the id of every drug in the model before the base edit, so no drug keeps an
            // id the caller sent. A null drug list is left alone.
            model.OperationDrugs?.ForEach(d => d.OperationDrugId = 0);
            return base.Edit(model, clinicId, clinicUserId);
        }

        public async Task<SearchResponseViewModel> Search(OperationSearchModel model, int clinicId, string clinicUserId)
        {
            var query = Query(clinicId);
            if (!string.IsNullOrWhiteSpace(model.Name))
                query = query.Where(o => o.Name.ToLower().Contains(model.Name.ToLower()));
            if (model.OperationCategoryId != null)
                query = query.Where(o => o.OperationCategoryId == model.OperationCategoryId);
            // Sorts by name before paging so the pages stay in a fixed order.
            return await Page(query.OrderBy(o => o.Name), model);
        }

        public async Task<List<OperationViewModel>> SearchByTerm(string term, string includeIds, int clinicId, string clinicUserId)
        {
            // A null answer from the id parser becomes an empty list.
            var ids = Ids(includeIds) ?? [];
            term = (term ?? "").ToLower();
            // Keeps operations whose name contains the term or whose id is in the list. Already
            // chosen ids therefore stay in the result even when they do not match. A null term
            // becomes empty text and matches every operation.
            var items = await base.Query(clinicId)
                .Where(o => o.Name.ToLower().Contains(term) || ids.Contains(o.OperationId))
                .OrderBy(o => o.Name).ToListAsync();
            return mapper.Map<List<OperationViewModel>>(items);
        }

        public async Task<bool> RemoveLock(int operationId, int clinicId, string clinicUserId)
        {
            var operation = await Find(operationId, clinicId);
            if (operation == null)
                return false;
            // Clears only the lock flag. False means no operation with this id exists in the
            // clinic.
            operation.IsLock = false;
            await db.SaveChangesAsync();
            return true;
        }
    }
}
