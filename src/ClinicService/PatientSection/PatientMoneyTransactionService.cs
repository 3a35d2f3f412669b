/*
 * Records patient payments and refunds, each paired with a clinic cash movement through
 * IMoneyTransactionHelper. PayMoney and Refund both go through Record, which inserts the row and
 * adds its movement inside one database transaction. EditPayMoney removes the old movement and
 * adds a new one. Delete removes the row and then its movement. Move picks the sign from
 * TransactionType, and the row's type and id are the key passed to both Add and Remove.
 */
using AutoMapper;
using ClinicModel.PatientSection;
using ClinicService.ClinicSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.PatientSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.PatientSection;

public interface IPatientMoneyTransactionService
{
    Task<bool> PayMoney(PatientMoneyTransactionViewModel model, int clinicId, string clinicUserId);
    Task<PatientMoneyTransactionViewModel> EditPayMoney(PatientMoneyTransactionViewModel model, int clinicId, string clinicUserId);
    Task<bool> Delete(int id, int clinicId, string clinicUserId);
    Task<SearchResponseViewModel> Search(PatientMoneyTransactionSearchModel model, int clinicId, string clinicUserId);
    Task<bool> Refund(PatientMoneyTransactionViewModel model, int clinicId, string clinicUserId);
}

/// <summary>
/// Payments and refunds of a patient; each row has one clinic cash movement (a refund's is negative).
/// </summary>
public class PatientMoneyTransactionService(ClinicDbContext db, IMapper mapper, IMoneyTransactionHelper moneyHelper)
    : BaseBusinessService<PatientMoneyTransaction, PatientMoneyTransactionViewModel>(db, mapper), IPatientMoneyTransactionService
{
    public Task<bool> PayMoney(PatientMoneyTransactionViewModel model, int clinicId, string clinicUserId)
    {
        return Record(model, MoneyTransactionTypeEnum.PatientPayment, clinicId, clinicUserId);
    }

    /// <summary>
    /// The balance is the sum of this patient's rows, with refunds counted as negative, and the new
    /// refund must not exceed it. Example: payments of 500 and 200 and an earlier refund of 300
    /// give 400, so a refund of 400 passes and 401 fails.
    /// </summary>
    public async Task<bool> Refund(PatientMoneyTransactionViewModel model, int clinicId, string clinicUserId)
    {
        var paid = await Query(clinicId).Where(t => t.PatientId == model.PatientId)
            .SumAsync(t => t.TransactionType == MoneyTransactionTypeEnum.PatientRefund ? -t.Amount : t.Amount);
        return model.Amount <= paid && await Record(model, MoneyTransactionTypeEnum.PatientRefund, clinicId, clinicUserId);
    }

    /// <summary>
    /// Rejects amounts of zero or less and patients outside this clinic. TransactionType is set by
    /// the caller, overriding whatever the model held. If Move returns null, the method returns
    /// without committing, and disposing the transaction rolls the inserted row back.
    /// </summary>
    private async Task<bool> Record(PatientMoneyTransactionViewModel model, MoneyTransactionTypeEnum type, int clinicId, string clinicUserId)
    {
        if (model.Amount <= 0 || !await db.Set<Patient>().AnyAsync(p => p.PatientId == model.PatientId && p.ClinicId == clinicId))
            return false;
        model.TransactionType = type;
        await using var transaction = await db.Database.BeginTransactionAsync();
        var saved = await Insert(model, clinicId, clinicUserId);
        if (await Move(saved, clinicId, clinicUserId) == null)
            return false;
        await transaction.CommitAsync();
        return true;
    }

    /// <summary>
    /// Type and patient are copied from the stored row, so an edit cannot turn a payment into a
    /// refund or move it to another patient. The row is edited, its old movement removed and a new
    /// one added, all within one transaction. A null from Move leaves all three uncommitted.
    /// </summary>
    public async Task<PatientMoneyTransactionViewModel> EditPayMoney(PatientMoneyTransactionViewModel model, int clinicId, string clinicUserId)
    {
        var entity = await Find(model.PatientMoneyTransactionId, clinicId);
        if (entity == null || model.Amount <= 0)
            return null;
        model.TransactionType = entity.TransactionType;
        model.PatientId = entity.PatientId;
        await using var transaction = await db.Database.BeginTransactionAsync();
        var saved = await Edit(model, clinicId, clinicUserId);
        await moneyHelper.Remove(saved.TransactionType, saved.PatientMoneyTransactionId, clinicId);
        if (await Move(saved, clinicId, clinicUserId) == null)
            return null;
        await transaction.CommitAsync();
        return saved;
    }

    /// <summary>
    /// The entity is loaded first because its TransactionType is needed to find the movement. The
    /// movement is removed only after the base delete succeeds. These two steps run without an
    /// explicit transaction.
    /// </summary>
    public override async Task<bool> Delete(int id, int clinicId, string clinicUserId)
    {
        var entity = await Find(id, clinicId);
        if (entity == null || !await base.Delete(id, clinicId, clinicUserId))
            return false;
        await moneyHelper.Remove(entity.TransactionType, id, clinicId);
        return true;
    }

    public Task<SearchResponseViewModel> Search(PatientMoneyTransactionSearchModel model, int clinicId, string clinicUserId)
    {
        // To is made inclusive of its whole day: a To on the 5th becomes midnight of the 6th, and
        // the filter uses <. From is compared as given, including any time part.
        var to = model.To?.Date.AddDays(1);
        var query = Query(clinicId).Where(t => (model.PatientId == null || t.PatientId == model.PatientId)
            && (model.From == null || t.Date >= model.From) && (to == null || t.Date < to)
            && (model.TransactionType == null || t.TransactionType == model.TransactionType));
        // The id breaks ties between rows with the same Date, so the paging order stays fixed.
        return Page(query.OrderByDescending(t => t.Date).ThenByDescending(t => t.PatientMoneyTransactionId), model);
    }

    private Task<ClinicMoneyTransaction> Move(PatientMoneyTransactionViewModel model, int clinicId, string clinicUserId)
    {
        var amount = model.TransactionType == MoneyTransactionTypeEnum.PatientRefund ? -model.Amount : model.Amount;
        return moneyHelper.Add(model.TransactionType, model.PatientMoneyTransactionId, amount, model.PaymentMethod,
            model.ClinicBranchId, model.ClinicLockerId, model.Date, clinicId, clinicUserId, model.Note);
    }
}
