/*
 * Creates, cancels and lists follow-up messages for an operation record, and runs a background
 * loop that sends the due ones. Schedule fills a message from a template, or from text given
 * directly, addresses it to the patient's mobile and works out its send date. The sender polls the
 * same table for messages that are due, not cancelled and not yet sent. It sets SentDate after
 * each successful send, so a sent or cancelled message drops out of both the active list and later
 * rounds.
 */
using AutoMapper;
using ClinicModel.OperationRecordSection;
using DraleTecCommonHelper;
using HealthyPlusCore;
using HealthyPlusModel;
using HealthyPlusModel.OperationRecordSection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace ClinicService.OperationRecordSection
{
    public interface IOperationRecordScheduledMessageService
    {
        Task<OperationRecordScheduledMessageViewModel> Schedule(ScheduleOperationFollowUpMessageModel model, int clinicId, string clinicUserId);
        Task<bool> Cancel(int id, int clinicId, string clinicUserId);
        Task<List<OperationRecordScheduledMessageViewModel>> GetActiveForOperationRecord(int operationRecordId, int clinicId, string clinicUserId);
    }

    /// <summary>
    /// Follow-up messages kept for the patient's mobile: a template's text sent its days after the operation,
    /// or a text given with its send date.
    /// </summary>
    public class OperationRecordScheduledMessageService(ClinicDbContext db, IMapper mapper)
        : BaseBusinessService<OperationRecordScheduledMessage, OperationRecordScheduledMessageViewModel>(db, mapper), IOperationRecordScheduledMessageService
    {
        public async Task<OperationRecordScheduledMessageViewModel> Schedule(ScheduleOperationFollowUpMessageModel model, int clinicId, string clinicUserId)
        {
            // Both lookups are limited to the clinic. A record or template of another clinic reads
            // as missing.
            var record = await db.Set<OperationRecord>().Include(r => r.Patient).FirstOrDefaultAsync(r => r.OperationRecordId == model.OperationRecordId && r.ClinicId == clinicId);
            var template = await db.Set<OperationFollowUpMessageTemplate>()
                .FirstOrDefaultAsync(t => t.OperationFollowUpMessageTemplateId == model.OperationFollowUpMessageTemplateId && t.ClinicId == clinicId);
            // A template's text wins over the model's message whenever the template is found.
            // Mobile is null when the record is missing.
            var message = new OperationRecordScheduledMessage { ClinicId = clinicId, OperationRecordId = model.OperationRecordId, Message = template?.Text ?? model.Message,
                OperationFollowUpMessageTemplateId = model.OperationFollowUpMessageTemplateId, Mobile = record?.Patient.Mobile };
            // The message is rejected when the record is missing, when a template id is given but
            // not found, or when the text or the patient's mobile is blank.
            if (record == null || (model.OperationFollowUpMessageTemplateId != null && template == null) || string.IsNullOrWhiteSpace(message.Message) || string.IsNullOrWhiteSpace(message.Mobile))
                return null;
            // An explicit SendDate wins. Otherwise it is the record date plus the template's
            // DaysAfter, so DaysAfter 3 sends three days after the operation. Without a template,
            // the record date itself is used.
            message.SendDate = model.SendDate ?? record.Date.AddDays(template?.DaysAfter ?? 0);
            db.Add(message);
            await db.SaveChangesAsync();
            return mapper.Map<OperationRecordScheduledMessageViewModel>(message);
        }

        public async Task<bool> Cancel(int id, int clinicId, string clinicUserId)
        {
            var message = await Find(id, clinicId);
            // Only a pending message can be cancelled. An already cancelled or already sent
            // message gives false.
            if (message == null || message.IsCancelled || message.SentDate != null)
                return false;
            message.IsCancelled = true;
            await db.SaveChangesAsync();
            return true;
        }

        public async Task<List<OperationRecordScheduledMessageViewModel>> GetActiveForOperationRecord(int operationRecordId, int clinicId, string clinicUserId)
        {
            // Active means neither cancelled nor sent. The messages come back in the order they
            // are due.
            return mapper.Map<List<OperationRecordScheduledMessageViewModel>>(await Query(clinicId)
                .Where(m => m.OperationRecordId == operationRecordId && !m.IsCancelled && m.SentDate == null).OrderBy(m => m.SendDate).ToListAsync());
        }
    }

    /// <summary>
    /// Every FollowUpMessages:IntervalSeconds, sends through the messaging gateway each follow-up message whose send date
    /// has come and that is neither cancelled nor sent, and marks it sent; one the gateway refuses waits for the next round.
    /// </summary>
    public class OperationRecordScheduledMessageSender(IServiceScopeFactory scopes, IConfiguration configuration) : BackgroundService
    {
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // The loop stops only through the token, either here or when the delay below is
            // cancelled.
            while (!stoppingToken.IsCancellationRequested)
            {
                // Each round gets a fresh scope, so the DbContext and message helper are new each
                // time and tracked state does not pile up across rounds.
                using (var scope = scopes.CreateScope())
                {
                    var db = scope.ServiceProvider.GetRequiredService<ClinicDbContext>();
                    var messageHelper = scope.ServiceProvider.GetRequiredService<IMessageHelper>();
                    // Due means SendDate is at or before the local clock's current time, so the
                    // stored send dates are compared as local times.
                    foreach (var message in await db.Set<OperationRecordScheduledMessage>()
                        .Where(m => !m.IsCancelled && m.SentDate == null && m.SendDate <= DateTime.Now).ToListAsync(stoppingToken))
                    {
                        try
                        {
                            await messageHelper.Send(message.Mobile, message.Message);
                            message.SentDate = DateTime.Now;
                            // Saving after each send keeps earlier messages marked as sent even if
                            // a later one fails.
                            await db.SaveChangesAsync(stoppingToken);
                        }
                        catch (Exception ex) when (ex is InvalidOperationException or HttpRequestException)
                        {
                        }
                    }
                }
                // The pause defaults to 5 seconds when the setting is absent.
                await Task.Delay(TimeSpan.FromSeconds(configuration.GetValue("FollowUpMessages:IntervalSeconds", 5)), stoppingToken);
            }
        }
    }
}
