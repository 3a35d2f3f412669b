/*
 * Manages a clinic's WhatsApp senders and reads its patient ratings. Linking runs in steps:
 * StartWhatsAppLink creates an instance through the message helper, RefreshWhatsAppQr and
 * CheckWhatsAppLink poll it, and CompleteWhatsAppLink saves a sender once the helper reports it
 * connected. Relinking repeats the QR and completion steps for a sender that is already saved.
 * Helper state reaches a stored sender only through Store. OtherClinics makes the polls return
 * null for an instance that another clinic's sender already holds.
 */
using AutoMapper;
using ClinicModel.MarketingCampaignSection;
using DraleTecCommonHelper;
using HealthyPlusCore;
using HealthyPlusModel;
using HealthyPlusModel.MarketingCampaignSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.MarketingCampaignSection
{
    public interface IClinicSmmSenderService : IBaseBusinessService<ClinicSmmSender, ClinicSmmSenderViewModel>
    {
        Task<ClinicSmmSenderViewModel> RefreshConnectionStatus(int id, int clinicId, string clinicUserId);
        Task<ClinicRatingStatsViewModel> GetRatingStats(int clinicId, string clinicUserId);
        Task<List<ClinicRatingViewModel>> GetRatings(int clinicId, string clinicUserId);
        Task<WhatsAppInstance> StartWhatsAppLink(SmmWhatsAppLinkStartModel model, int clinicId, string clinicUserId);
        Task<WhatsAppInstance> RefreshWhatsAppQr(string instanceId, int clinicId, string clinicUserId);
        Task<WhatsAppInstance> CheckWhatsAppLink(SmmWhatsAppLinkStatusModel model, int clinicId, string clinicUserId);
        Task<ClinicSmmSenderViewModel> CompleteWhatsAppLink(SmmWhatsAppLinkStatusModel model, int clinicId, string clinicUserId);
        Task<WhatsAppInstance> RelinkWhatsApp(SmmWhatsAppRelinkModel model, int clinicId, string clinicUserId);
        Task<ClinicSmmSenderViewModel> CompleteWhatsAppRelink(SmmWhatsAppRelinkModel model, int clinicId, string clinicUserId);
    }

    public class ClinicSmmSenderService(ClinicDbContext db, IMapper mapper, IMessageHelper messageHelper)
        : BaseBusinessService<ClinicSmmSender, ClinicSmmSenderViewModel>(db, mapper), IClinicSmmSenderService
    {
        /// <summary>
        /// Rereads the instance from the helper and writes its state onto the sender. GetInstance
        /// runs before Store, so when it fails with either caught type the method returns null,
        /// nothing is saved and the tracked sender is unchanged. Other exception types propagate.
        /// </summary>
        public async Task<ClinicSmmSenderViewModel> RefreshConnectionStatus(int id, int clinicId, string clinicUserId)
        {
            var sender = await Find(id, clinicId);
            if (sender == null)
                return null;
            try
            {
                Store(sender, await messageHelper.GetInstance(sender.InstanceId));
            }
            catch (Exception ex) when (ex is InvalidOperationException or HttpRequestException)
            {
                return null;
            }
            await db.SaveChangesAsync();
            return mapper.Map<ClinicSmmSenderViewModel>(sender);
        }

        /// <summary>
        /// Loads every score of the clinic into memory and derives the stats there. For scores 5, 4
        /// and 4: Count is 3, Average is 13/3 rounded to 4.33, and ByScore is {4: 2, 5: 1}. With no
        /// ratings, the guard sets Average to 0 instead of averaging an empty list.
        /// </summary>
        public async Task<ClinicRatingStatsViewModel> GetRatingStats(int clinicId, string clinicUserId)
        {
            var scores = await db.Set<ClinicRating>().Where(r => r.ClinicId == clinicId).Select(r => r.Score).ToListAsync();
            return new ClinicRatingStatsViewModel
            {
                Count = scores.Count,
                Average = scores.Count == 0 ? 0 : Math.Round(scores.Average(), 2),
                ByScore = scores.GroupBy(s => s).OrderBy(g => g.Key).ToDictionary(g => g.Key, g => g.Count())
            };
        }

        /// <summary>
        /// Returns the clinic's ratings newest first, with each rating's Patient loaded for the
        /// mapping.
        /// </summary>
        public async Task<List<ClinicRatingViewModel>> GetRatings(int clinicId, string clinicUserId) =>
            mapper.Map<List<ClinicRatingViewModel>>(await db.Set<ClinicRating>().Include(r => r.Patient).Where(r => r.ClinicId == clinicId).OrderByDescending(r => r.Date).ToListAsync());

        /// <summary>
        /// Nothing is stored here; a sender row exists only after CompleteWhatsAppLink.
        /// </summary>
        public Task<WhatsAppInstance> StartWhatsAppLink(SmmWhatsAppLinkStartModel model, int clinicId, string clinicUserId) => messageHelper.CreateInstance(model.Name);

        /// <summary>
        /// An instance that no sender holds yet passes, because OtherClinics matches only senders
        /// of other clinics.
        /// </summary>
        public async Task<WhatsAppInstance> RefreshWhatsAppQr(string instanceId, int clinicId, string clinicUserId) =>
            await OtherClinics(instanceId, clinicId) ? null : await messageHelper.NewQr(instanceId);

        public async Task<WhatsAppInstance> CheckWhatsAppLink(SmmWhatsAppLinkStatusModel model, int clinicId, string clinicUserId) =>
            await OtherClinics(model.InstanceId, clinicId) ? null : await messageHelper.GetInstance(model.InstanceId);

        /// <summary>
        /// The duplicate check spans all clinics and runs before any helper call, so this method
        /// never saves a second sender for one instance. Linked throws unless the helper reports
        /// connected. A null Name falls back to the instance's name, and the mobile and status come
        /// from the helper.
        /// </summary>
        public async Task<ClinicSmmSenderViewModel> CompleteWhatsAppLink(SmmWhatsAppLinkStatusModel model, int clinicId, string clinicUserId)
        {
            if (await db.Set<ClinicSmmSender>().AnyAsync(s => s.InstanceId == model.InstanceId))
                throw new InvalidOperationException("This number is already linked.");
            var instance = await Linked(model.InstanceId);
            return await Insert(new ClinicSmmSenderViewModel { Name = model.Name ?? instance.Name, Mobile = instance.Phone, InstanceId = instance.InstanceId, ConnectionStatus = instance.State, ConnectionCheckedDate = DateTime.Now },
                clinicId, clinicUserId);
        }

        public async Task<WhatsAppInstance> RelinkWhatsApp(SmmWhatsAppRelinkModel model, int clinicId, string clinicUserId)
        {
            var sender = await Find(model.ClinicSmmSenderId, clinicId);
            return sender == null ? null : await messageHelper.NewQr(sender.InstanceId);
        }

        /// <summary>
        /// The helper must report connected again. The sender's status and mobile are then
        /// refreshed, the change is stamped with the user, and the result is saved.
        /// </summary>
        public async Task<ClinicSmmSenderViewModel> CompleteWhatsAppRelink(SmmWhatsAppRelinkModel model, int clinicId, string clinicUserId)
        {
            var sender = await Find(model.ClinicSmmSenderId, clinicId);
            if (sender == null)
                return null;
            Store(sender, await Linked(sender.InstanceId));
            Stamp(db.Entry(sender), "Modified", clinicUserId);
            await db.SaveChangesAsync();
            return mapper.Map<ClinicSmmSenderViewModel>(sender);
        }

        /// <summary>
        /// The state must equal the exact lowercase string connected; any other value throws.
        /// </summary>
        private async Task<WhatsAppInstance> Linked(string instanceId)
        {
            var instance = await messageHelper.GetInstance(instanceId);
            if (instance.State != "connected")
                throw new InvalidOperationException("The number is not linked yet.");
            return instance;
        }

        private Task<bool> OtherClinics(string instanceId, int clinicId) => db.Set<ClinicSmmSender>().AnyAsync(s => s.InstanceId == instanceId && s.ClinicId != clinicId);

        /// <summary>
        /// Status and checked time always change. Mobile changes only when the helper returns a
        /// phone, so a null phone keeps the stored number.
        /// </summary>
        private static void Store(ClinicSmmSender sender, WhatsAppInstance instance)
        {
            (sender.ConnectionStatus, sender.ConnectionCheckedDate) = (instance.State, DateTime.Now);
            if (instance.Phone != null)
                sender.Mobile = instance.Phone;
        }
    }
}
