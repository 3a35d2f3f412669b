/*
 * Records payments made to doctors and keeps a matching money movement through
 * IMoneyTransactionHelper. Insert and Edit save the payment through the base service and then
 * replace its movement inside one database transaction, so a failed movement also undoes the
 * payment save. Search pages payments by doctor, branch and date, and Statistics sets each
 * doctor's dues from operation records against payments. Both use the same date and branch rules
 * as Filter.
 */
using AutoMapper;
using ClinicModel.MedicalStaffSection;
using ClinicService.ClinicSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.OperationRecordSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.MedicalStaffSection
{
    public interface IDoctorMoneyTransactionService : IBaseBusinessService<DoctorMoneyTransaction, DoctorMoneyTransactionViewModel>
    {
        Task<SearchResponseViewModel> Search(DoctorMoneyTransactionSearchModel model, int clinicId, string clinicUserId);
        Task<List<SV_DoctorMoneyTransactionViewModel>> Statistics(DoctorMoneyTransactionSearchModel model, int clinicId, string clinicUserId);
    }

    public class DoctorMoneyTransactionService(ClinicDbContext db, IMapper mapper, IMoneyTransactionHelper moneyHelper)
        : BaseBusinessService<DoctorMoneyTransaction, DoctorMoneyTransactionViewModel>(db, mapper), IDoctorMoneyTransactionService
    {
        public override async Task<DoctorMoneyTransactionViewModel> Insert(DoctorMoneyTransactionViewModel model, int clinicId, string clinicUserId)
        {
            await using var transaction = await db.Database.BeginTransactionAsync();
            var result = await base.Insert(model, clinicId, clinicUserId);
            // Returning before CommitAsync leaves the transaction uncommitted, so disposing it
            // when the method ends rolls back the base insert.
            if (result == null || !await Move(result, clinicId, clinicUserId))
                return null;
            await transaction.CommitAsync();
            return result;
        }

        public override async Task<DoctorMoneyTransactionViewModel> Edit(DoctorMoneyTransactionViewModel model, int clinicId, string clinicUserId)
        {
            await using var transaction = await db.Database.BeginTransactionAsync();
            var result = await base.Edit(model, clinicId, clinicUserId);
            if (result == null || !await Move(result, clinicId, clinicUserId))
                return null;
            await transaction.CommitAsync();
            return result;
        }

        public override async Task<bool> Delete(int id, int clinicId, string clinicUserId)
        {
            // The money movement is removed only after the base delete reports success.
            if (!await base.Delete(id, clinicId, clinicUserId))
                return false;
            await moneyHelper.Remove(MoneyTransactionTypeEnum.DoctorPayment, id, clinicId);
            return true;
        }

        private async Task<bool> Move(DoctorMoneyTransactionViewModel payment, int clinicId, string clinicUserId)
        {
            // Any earlier movement for this payment id is removed first, so an edit replaces the
            // movement rather than adding a second one. The amount is written negated, so a
            // payment of 300 becomes -300. Success means Add returned non-null.
            await moneyHelper.Remove(MoneyTransactionTypeEnum.DoctorPayment, payment.DoctorMoneyTransactionId, clinicId);
            return await moneyHelper.Add(MoneyTransactionTypeEnum.DoctorPayment, payment.DoctorMoneyTransactionId, -payment.Amount, payment.PaymentMethod,
                payment.ClinicBranchId, payment.ClinicLockerId, payment.Date, clinicId, clinicUserId, payment.Note) != null;
        }

        private IQueryable<DoctorMoneyTransaction> Filter(DoctorMoneyTransactionSearchModel model, int clinicId)
        {
            // DateTo is moved one day forward and used as an exclusive bound, so the whole DateTo
            // day is included: DateTo on day 10 gives Date before day 11 at midnight. Each null
            // filter field is skipped.
            var to = model.DateTo?.AddDays(1);
            return Query(clinicId).Where(t => (model.DoctorId == null || t.DoctorId == model.DoctorId) && (model.ClinicBranchId == null || t.ClinicBranchId == model.ClinicBranchId)
                && (model.DateFrom == null || t.Date >= model.DateFrom) && (to == null || t.Date < to));
        }

        public Task<SearchResponseViewModel> Search(DoctorMoneyTransactionSearchModel model, int clinicId, string clinicUserId)
        {
            // Newest first; the id breaks ties between payments on the same date.
            return Page(Filter(model, clinicId).OrderByDescending(t => t.Date).ThenByDescending(t => t.DoctorMoneyTransactionId), model);
        }

        public Task<List<SV_DoctorMoneyTransactionViewModel>> Statistics(DoctorMoneyTransactionSearchModel model, int clinicId, string clinicUserId)
        {
            var to = model.DateTo?.AddDays(1);
            // Operation records get the same branch and date rules as Filter, but not the doctor
            // filter, which is applied to the doctor list instead.
            var records = db.Set<OperationRecord>().Where(r => r.ClinicId == clinicId && (model.ClinicBranchId == null || r.ClinicBranchId == model.ClinicBranchId)
                && (model.DateFrom == null || r.Date >= model.DateFrom) && (to == null || r.Date < to));
            var payments = Filter(model, clinicId);
            // One row per clinic doctor in id order, including doctors with nothing in the range.
            // Dues adds the DoctorRatio of their operation records and Paid adds their payment
            // amounts, both computed inside the query.
            return db.Set<Doctor>().Where(d => d.ClinicId == clinicId && (model.DoctorId == null || d.DoctorId == model.DoctorId)).OrderBy(d => d.DoctorId)
                .Select(d => new SV_DoctorMoneyTransactionViewModel
                {
                    DoctorId = d.DoctorId,
                    DoctorName = d.Name,
                    Dues = records.Where(r => r.DoctorId == d.DoctorId).Sum(r => r.DoctorRatio),
                    Paid = payments.Where(t => t.DoctorId == d.DoctorId).Sum(t => t.Amount)
                }).ToListAsync();
        }
    }
}
