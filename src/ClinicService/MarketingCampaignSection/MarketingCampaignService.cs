/*
 * Runs patient messaging campaigns for one clinic. Launch freezes the Audience filter into pending
 * message rows, saves them with the campaign in one SaveChanges, and sends them within the same
 * call through Send. Status moves only through Change, a conditional UPDATE, so Pause, Resume and
 * Cancel succeed only from the statuses they list, and each success writes a log row. Send and
 * Cancel touch only Pending messages, so a resumed campaign continues where it stopped and never
 * resends sent or failed ones.
 */
using AutoMapper;
using ClinicModel.MarketingCampaignSection;
using DraleTecCommonHelper;
using HealthyPlusCore;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.MarketingCampaignSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.PatientSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.MarketingCampaignSection
{
    public interface IMarketingCampaignService : IBaseBusinessService<MarketingCampaign, MarketingCampaignViewModel>
    {
        Task<SearchResponseViewModel> Search(MarketingCampaignSearchModel model, int clinicId, string clinicUserId);
        Task<int> PreviewAudience(MarketingCampaignPreviewModel model, int clinicId, string clinicUserId);
        Task<MarketingCampaignViewModel> Launch(MarketingCampaignLaunchModel model, int clinicId, string clinicUserId);
        Task<bool> Pause(int id, int clinicId, string clinicUserId);
        Task<bool> Resume(int id, int clinicId, string clinicUserId);
        Task<bool> Cancel(int id, int clinicId, string clinicUserId);
        Task<SearchResponseViewModel> SearchMessages(MarketingCampaignMessageSearchModel model, int clinicId, string clinicUserId);
        Task<List<MarketingCampaignLogViewModel>> GetLogs(int id, int clinicId, string clinicUserId);
    }

    /// <summary>
    /// A campaign sends one message to each patient its filter reached, through one sender, within the
    /// launch or resume request; before each message it rereads its status, so a pause or cancel stops it.
    /// </summary>
    public class MarketingCampaignService(ClinicDbContext db, IMapper mapper, IMessageHelper messageHelper)
        : BaseBusinessService<MarketingCampaign, MarketingCampaignViewModel>(db, mapper), IMarketingCampaignService
    {
        /// <summary>
        /// Name matches as a substring and Status matches exactly; a null filter is ignored. The
        /// newest ids come first before Page applies the paging.
        /// </summary>
        public Task<SearchResponseViewModel> Search(MarketingCampaignSearchModel model, int clinicId, string clinicUserId) =>
            Page(Query(clinicId).Where(c => (model.Name == null || c.Name.Contains(model.Name)) && (model.Status == null || c.Status == model.Status)).OrderByDescending(c => c.MarketingCampaignId), model);

        /// <summary>
        /// Uses the same query as Launch, so patients added or changed in between can make the
        /// launched total differ from the preview.
        /// </summary>
        public Task<int> PreviewAudience(MarketingCampaignPreviewModel model, int clinicId, string clinicUserId) => Audience(model, clinicId).CountAsync();

        /// <summary>
        /// Returns null, creating nothing, when the sender is not one of this clinic's.
        /// </summary>
        public async Task<MarketingCampaignViewModel> Launch(MarketingCampaignLaunchModel model, int clinicId, string clinicUserId)
        {
            if (!await db.Set<ClinicSmmSender>().AnyAsync(s => s.ClinicSmmSenderId == model.ClinicSmmSenderId && s.ClinicId == clinicId))
                return null;
            // The mapped clinic, status and creator are overwritten, so the request cannot set
            // them.
            var campaign = mapper.Map<MarketingCampaign>(model);
            (campaign.ClinicId, campaign.Status, campaign.CreatedId, campaign.CreatedDate) =
                (clinicId, MarketingCampaignStatusEnum.Running, clinicUserId, DateTime.Now);
            // Only id and mobile are read, and TotalCount is fixed here. For 3 matching patients,
            // TotalCount is 3, three Pending messages are added, and the log reads Launched for 3
            // patients.
            var patients = await Audience(model, clinicId).Select(p => new { p.PatientId, p.Mobile }).ToListAsync();
            campaign.TotalCount = patients.Count;
            // Messages refer to the campaign through the navigation, so one SaveChanges inserts
            // both and fills in the keys. Log needs the generated MarketingCampaignId, so it must
            // run after the save.
            db.AddRange(patients.Select(p => new MarketingCampaignMessage
            {
                ClinicId = clinicId, MarketingCampaign = campaign, PatientId = p.PatientId, Mobile = p.Mobile, Status = MarketingCampaignMessageStatusEnum.Pending
            }));
            await db.SaveChangesAsync();
            await Log(campaign.MarketingCampaignId, clinicId, clinicUserId, $"Launched for {patients.Count} patients");
            await Send(campaign, clinicUserId);
            return mapper.Map<MarketingCampaignViewModel>(campaign);
        }

        public Task<bool> Pause(int id, int clinicId, string clinicUserId) =>
            Change(id, clinicId, clinicUserId, MarketingCampaignStatusEnum.Paused, "Paused", MarketingCampaignStatusEnum.Running);

        /// <summary>
        /// Only a Paused campaign resumes. Send then works on the entity returned by Find and picks
        /// up the messages still Pending.
        /// </summary>
        public async Task<bool> Resume(int id, int clinicId, string clinicUserId)
        {
            if (!await Change(id, clinicId, clinicUserId, MarketingCampaignStatusEnum.Running, "Resumed", MarketingCampaignStatusEnum.Paused))
                return false;
            await Send(await Find(id, clinicId), clinicUserId);
            return true;
        }

        /// <summary>
        /// Allowed from Running or Paused. Pending messages are set to Cancelled in one database
        /// UPDATE, and a Send loop that is running stops at its next status check.
        /// </summary>
        public async Task<bool> Cancel(int id, int clinicId, string clinicUserId)
        {
            if (!await Change(id, clinicId, clinicUserId, MarketingCampaignStatusEnum.Cancelled, "Cancelled",
                    MarketingCampaignStatusEnum.Running, MarketingCampaignStatusEnum.Paused))
                return false;
            await db.Set<MarketingCampaignMessage>().Where(m => m.MarketingCampaignId == id && m.Status == MarketingCampaignMessageStatusEnum.Pending)
                .ExecuteUpdateAsync(s => s.SetProperty(m => m.Status, MarketingCampaignMessageStatusEnum.Cancelled));
            return true;
        }

        public async Task<SearchResponseViewModel> SearchMessages(MarketingCampaignMessageSearchModel model, int clinicId, string clinicUserId)
        {
            // A page below 1 counts as 1, so page 3 with 20 per page skips 40 rows. Total is
            // counted on the whole filtered query before paging.
            var query = db.Set<MarketingCampaignMessage>().Include(m => m.Patient).Where(m => m.ClinicId == clinicId && (model.MarketingCampaignId == null || m.MarketingCampaignId == model.MarketingCampaignId)
                && (model.Status == null || m.Status == model.Status)).OrderBy(m => m.MarketingCampaignMessageId);
            return new SearchResponseViewModel
            {
                Total = await query.CountAsync(),
                Data = mapper.Map<List<MarketingCampaignMessageViewModel>>(await query.Skip((Math.Max(model.Page, 1) - 1) * model.RecordPerPage).Take(model.RecordPerPage).ToListAsync())
            };
        }

        /// <summary>
        /// Oldest entry first; the clinic filter applies as well as the campaign filter.
        /// </summary>
        public Task<List<MarketingCampaignLogViewModel>> GetLogs(int id, int clinicId, string clinicUserId) =>
            db.Set<MarketingCampaignLog>().Where(l => l.MarketingCampaignId == id && l.ClinicId == clinicId).OrderBy(l => l.MarketingCampaignLogId)
                .Select(l => new MarketingCampaignLogViewModel { Text = l.Text, Date = l.Date }).ToListAsync();

        /// <summary>
        /// Launch passes its launch model here, so that type must be usable as a preview model. A
        /// patient needs a non-empty mobile, and each null filter is ignored. OperationId keeps
        /// only patients with at least one record of that operation.
        /// </summary>
        private IQueryable<Patient> Audience(MarketingCampaignPreviewModel model, int clinicId) =>
            db.Set<Patient>().Where(p => p.ClinicId == clinicId && p.Mobile != null && p.Mobile != ""
                && (model.GenderId == null || p.GenderId == model.GenderId)
                && (model.CompanyId == null || p.CompanyId == model.CompanyId)
                && (model.OperationId == null || db.Set<OperationRecord>().Any(r => r.PatientId == p.PatientId && r.OperationId == model.OperationId)));

        private async Task Send(MarketingCampaign campaign, string clinicUserId)
        {
            var id = campaign.MarketingCampaignId;
            // The sender's instance id is read once for the whole run. Messages go out in id
            // order.
            var instanceId = await db.Set<ClinicSmmSender>().Where(s => s.ClinicSmmSenderId == campaign.ClinicSmmSenderId).Select(s => s.InstanceId).FirstOrDefaultAsync();
            foreach (var message in await db.Set<MarketingCampaignMessage>()
                .Where(m => m.MarketingCampaignId == id && m.Status == MarketingCampaignMessageStatusEnum.Pending)
                .OrderBy(m => m.MarketingCampaignMessageId).ToListAsync())
            {
                if (await db.Set<MarketingCampaign>().Where(c => c.MarketingCampaignId == id).Select(c => c.Status).FirstAsync()
                    != MarketingCampaignStatusEnum.Running)
                    break;
                try
                {
                    // Only these two exception types mark a message Failed with its error text.
                    // Any other exception leaves the loop and propagates.
                    await messageHelper.Send(message.Mobile, campaign.Message, instanceId);
                    (message.Status, message.SentDate) = (MarketingCampaignMessageStatusEnum.Sent, DateTime.Now);
                    campaign.SentCount++;
                }
                catch (Exception ex) when (ex is InvalidOperationException or HttpRequestException)
                {
                    (message.Status, message.Error) = (MarketingCampaignMessageStatusEnum.Failed, ex.Message);
                    campaign.FailedCount++;
                }
                // Saving after each message stores its status and the counters, so a stop leaves
                // finished messages recorded and the rest Pending.
                await db.SaveChangesAsync();
            }
            // The update matches only while the campaign is still Running, so a paused or
            // cancelled campaign never becomes Completed. The completion log is written only when
            // a row changed.
            if (await db.Set<MarketingCampaign>().Where(c => c.MarketingCampaignId == id && c.Status == MarketingCampaignStatusEnum.Running)
                .ExecuteUpdateAsync(s => s.SetProperty(c => c.Status, MarketingCampaignStatusEnum.Completed)) > 0)
                await Log(id, campaign.ClinicId, clinicUserId, $"Completed: {campaign.SentCount} sent, {campaign.FailedCount} failed");
            // ExecuteUpdateAsync bypasses the change tracker, so the tracked entity still holds
            // the old status. Reloading brings in the status stored in the database, such as
            // Completed.
            await db.Entry(campaign).ReloadAsync();
        }

        /// <summary>
        /// Zero updated rows returns false with no log. That happens when the campaign is missing,
        /// belongs to another clinic, or is in none of the from statuses; Pause on a Paused
        /// campaign is one example.
        /// </summary>
        private async Task<bool> Change(int id, int clinicId, string clinicUserId, MarketingCampaignStatusEnum status, string text,
            params MarketingCampaignStatusEnum[] from)
        {
            if (await Query(clinicId).Where(c => c.MarketingCampaignId == id && from.Contains(c.Status))
                .ExecuteUpdateAsync(s => s.SetProperty(c => c.Status, status).SetProperty(c => c.ModifiedId, clinicUserId).SetProperty(c => c.ModifiedDate, DateTime.Now)) == 0)
                return false;
            await Log(id, clinicId, clinicUserId, text);
            return true;
        }

        /// <summary>
        /// Saves at once, which also writes any other tracked changes pending in the context.
        /// </summary>
        private async Task Log(int id, int clinicId, string clinicUserId, string text)
        {
            db.Add(new MarketingCampaignLog { MarketingCampaignId = id, ClinicId = clinicId, CreatedId = clinicUserId, Text = text, Date = DateTime.Now });
            await db.SaveChangesAsync();
        }
    }
}
