/*
 * Manages named prescription templates, that is, drug item lists that can be reused, with soft
 * deletion. The overridden query hides deleted templates and loads the items in id order with
 * their drugs. Upsert validates the drugs, then either inserts through the base service or
 * replaces the stored items. It always answers with a fresh read by id.
 */
using AutoMapper;
using ClinicModel.OperationRecordSection;
using HealthyPlusCore;
using HealthyPlusModel;
using HealthyPlusModel.OperationRecordSection.Prescription;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.OperationRecordSection.Prescription
{
    public interface IPrescriptionTemplateService : IBaseBusinessService<PrescriptionTemplate, PrescriptionTemplateViewModel>
    {
        Task<List<PrescriptionTemplateViewModel>> Search(string q, int clinicId, string clinicUserId);
        Task<PrescriptionTemplateViewModel> Upsert(PrescriptionTemplateViewModel model, int clinicId, string clinicUserId);
        Task<bool> SoftDelete(int id, int clinicId, string clinicUserId);
    }

    public class PrescriptionTemplateService(ClinicDbContext db, IMapper mapper)
        : BaseBusinessService<PrescriptionTemplate, PrescriptionTemplateViewModel>(db, mapper), IPrescriptionTemplateService
    {
        protected override IQueryable<PrescriptionTemplate> Query(int clinicId)
        {
            // Templates marked deleted drop out of this query and of the search built on it.
            return base.Query(clinicId).Where(t => !t.IsDeleted)
                .Include(t => t.Items.OrderBy(i => i.PrescriptionTemplateItemId)).ThenInclude(i => i.PrescriptionDrug);
        }

        public async Task<List<PrescriptionTemplateViewModel>> Search(string q, int clinicId, string clinicUserId)
        {
            q ??= "";
            // A null term matches every template, and the match ignores case.
            var templates = await Query(clinicId).Where(t => t.Name.ToLower().Contains(q.ToLower())).OrderBy(t => t.Name).ToListAsync();
            return mapper.Map<List<PrescriptionTemplateViewModel>>(templates);
        }

        public async Task<PrescriptionTemplateViewModel> Upsert(PrescriptionTemplateViewModel model, int clinicId, string clinicUserId)
        {
            // Null when any item refers to a drug outside the clinic, whether the call inserts or
            // edits.
            if (!await PrescriptionDrugService.AllInClinic(db, model.Items, clinicId))
                return null;
            var id = model.PrescriptionTemplateId;
            // Id 0 means a new template. Its id comes from the base insert's answer, so the final
            // read can find it.
            if (id == 0)
            {
                id = (await Insert(model, clinicId, clinicUserId)).PrescriptionTemplateId;
            }
            else
            {
                var template = await Find(id, clinicId);
                if (template == null)
                    return null;
                // The old items are removed before mapping so the template ends up with only the
                // model's items.
                db.RemoveRange(template.Items);
                mapper.Map(model, template);
                await db.SaveChangesAsync();
            }
            // Re-reads the template instead of returning the model, so the answer shows what was
            // stored.
            return await GetById(id, clinicId, clinicUserId);
        }

        public async Task<bool> SoftDelete(int id, int clinicId, string clinicUserId)
        {
            var template = await Find(id, clinicId);
            if (template == null)
                return false;
            // The row stays in the table. Only the flag changes, and it hides the template from
            // the overridden query.
            template.IsDeleted = true;
            await db.SaveChangesAsync();
            return true;
        }
    }
}
