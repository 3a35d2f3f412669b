/*
 * Manages follow-up message templates attached to operations. Insert and Edit go through the base
 * service only after checking that the template's operation belongs to the calling clinic, and
 * return null otherwise. GetForOperation lists an operation's templates in order of their
 * DaysAfter value.
 */
using AutoMapper;
using ClinicModel.OperationRecordSection;
using HealthyPlusCore;
using HealthyPlusModel;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.OperationSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.OperationRecordSection
{
    public interface IOperationFollowUpMessageTemplateService : IBaseBusinessService<OperationFollowUpMessageTemplate, OperationFollowUpMessageTemplateViewModel>
    {
        Task<List<OperationFollowUpMessageTemplateViewModel>> GetForOperation(int operationId, int clinicId, string clinicUserId);
    }

    public class OperationFollowUpMessageTemplateService(ClinicDbContext db, IMapper mapper)
        : BaseBusinessService<OperationFollowUpMessageTemplate, OperationFollowUpMessageTemplateViewModel>(db, mapper), IOperationFollowUpMessageTemplateService
    {
        public override async Task<OperationFollowUpMessageTemplateViewModel> Insert(OperationFollowUpMessageTemplateViewModel model, int clinicId, string clinicUserId)
        {
            return await OperationFound(model, clinicId) ? await base.Insert(model, clinicId, clinicUserId) : null;
        }

        public override async Task<OperationFollowUpMessageTemplateViewModel> Edit(OperationFollowUpMessageTemplateViewModel model, int clinicId, string clinicUserId)
        {
            return await OperationFound(model, clinicId) ? await base.Edit(model, clinicId, clinicUserId) : null;
        }

        /// <summary>
        /// The operation is matched by both id and clinic, so a template cannot be attached to
        /// another clinic's operation.
        /// </summary>
        private Task<bool> OperationFound(OperationFollowUpMessageTemplateViewModel model, int clinicId)
        {
            return db.Set<Operation>().AnyAsync(o => o.OperationId == model.OperationId && o.ClinicId == clinicId);
        }

        public async Task<List<OperationFollowUpMessageTemplateViewModel>> GetForOperation(int operationId, int clinicId, string clinicUserId)
        {
            // Ordering by DaysAfter gives the templates in send order, earliest first.
            return mapper.Map<List<OperationFollowUpMessageTemplateViewModel>>(await Query(clinicId).Where(t => t.OperationId == operationId).OrderBy(t => t.DaysAfter).ToListAsync());
        }
    }
}
