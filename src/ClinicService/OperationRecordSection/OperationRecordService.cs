/*
 * Handles operation records: create, edit, delete, search, totals, export, printing, payment views
 * and full refunds. Insert, InsertList and Edit all go through Save inside a database transaction.
 * Save validates the record, writes it, replaces its receipts, recomputes the doctor's share and
 * then reallocates payments. Any false step returns before commit, and the transaction is rolled
 * back when disposed. Delete, after the base delete succeeds, removes the money transactions of
 * the record's receipts and of the returns on them. Search, SearchTotal and
 * ExportOperationRecordReport share the search helper's filter.
 */
using System.Net;
using AutoMapper;
using ClinicModel.DoctorsPaymentSection;
using ClinicModel.OperationRecordSection;
using ClinicService.ClinicSection.Helper;
using ClinicService.MedicalStaffSection;
using ClinicService.OperationRecordSection.Helper;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.OperationRecordSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.OperationRecordSection
{
    public interface IOperationRecordService : IBaseBusinessService<OperationRecord, OperationRecordViewModel>
    {
        Task<bool> InsertList(List<OperationRecordViewModel> list, int clinicId, string clinicUserId);
        Task<SearchResponseViewModel> Search(OperationRecordSearchModel model, int clinicId, string clinicUserId);
        Task<OperationRecordTotalViewModel> SearchTotal(OperationRecordSearchModel model, int clinicId, string clinicUserId);
        Task<OperationRecordViewModel> ChangeIsDoctorCase(int operationRecordId, bool isDoctorCase, int clinicId, string clinicUserId);
        Task<string> ExportOperationRecordReport(OperationRecordSearchModel model, int clinicId, string clinicUserId, string lang);
        Task<string> PrintOperationRecordLabel(int id, int clinicId, string clinicUserId);
        Task<string> PrintOperationRecordReceipt(int id, int clinicId, string clinicUserId);
        Task<string> PrintOperationRecordTicket(int id, int clinicId, string clinicUserId);
        Task<OperationRecordPaymentsViewModel> GetPaymentsOfOperationRecord(int id, int clinicId, string clinicUserId);
        Task<List<ReturnedOperationRecordReceiptViewModel>> RefundFullProcedure(RefundFullProcedureModel model, int clinicId, string clinicUserId);
        Task<OperationRecordPaymentsViewModel> FixPaymentAllocation(int operationRecordId, int clinicId, string clinicUserId);
    }

    public class OperationRecordService(ClinicDbContext db, IMapper mapper, IOperationRecordInsertHelper insertHelper, IOperationRecordEditHelper editHelper,
        IOperationRecordSearchHelper searchHelper, IDoctorOperationRatioService ratioService, IMoneyTransactionHelper moneyHelper, IFileHelper fileHelper)
        : BaseBusinessService<OperationRecord, OperationRecordViewModel>(db, mapper), IOperationRecordService
    {
        /// <summary>
        /// These includes feed mapping, printing and the receipts used by the refund. SearchTotal
        /// uses base.Query instead, so the sum does not drag in related rows.
        /// </summary>
        protected override IQueryable<OperationRecord> Query(int clinicId)
        {
            return base.Query(clinicId).Include(r => r.Patient).Include(r => r.Operation).Include(r => r.Doctor).Include(r => r.Nurse)
                .Include(r => r.OperationRecordDrugs).Include(r => r.OperationRecordReceipts);
        }

        public override async Task<OperationRecordViewModel> Insert(OperationRecordViewModel model, int clinicId, string clinicUserId)
        {
            // Save writes the new id back into the model, which is how GetById finds the record
            // just inserted.
            return await InsertList([model], clinicId, clinicUserId) ? await GetById(model.OperationRecordId, clinicId, clinicUserId) : null;
        }

        public override async Task<OperationRecordViewModel> Edit(OperationRecordViewModel model, int clinicId, string clinicUserId)
        {
            await using var transaction = await db.Database.BeginTransactionAsync();
            // On failure the method returns without commit. Disposing the transaction then undoes
            // any partial writes.
            if (!await Save(model, true, clinicId, clinicUserId))
                return null;
            await transaction.CommitAsync();
            return await GetById(model.OperationRecordId, clinicId, clinicUserId);
        }

        /// <summary>
        /// All or nothing: the first invalid model returns false and rolls back the models saved
        /// before it in the same list.
        /// </summary>
        public async Task<bool> InsertList(List<OperationRecordViewModel> list, int clinicId, string clinicUserId)
        {
            await using var transaction = await db.Database.BeginTransactionAsync();
            foreach (var model in list)
            {
                if (!await Save(model, false, clinicId, clinicUserId))
                    return false;
            }
            await transaction.CommitAsync();
            return true;
        }

        /// <summary>
        /// Saves the record and its drugs, makes its receipts the given ones with their cash, then computes the
        /// doctor's share and spreads the receipts over its cost. The saved id is put back into the model.
        /// </summary>
        private async Task<bool> Save(OperationRecordViewModel model, bool edit, int clinicId, string clinicUserId)
        {
            if (!await insertHelper.Valid(model, clinicId))
                return false;
            // Drug ids are reset to 0, so each drug in the model is written as a new row instead
            // of being matched to an existing id.
            model.OperationRecordDrugs?.ForEach(d => d.OperationRecordDrugId = 0);
            var saved = edit ? await base.Edit(model, clinicId, clinicUserId) : await base.Insert(model, clinicId, clinicUserId);
            if (saved == null)
                return false;
            model.OperationRecordId = saved.OperationRecordId;
            // The steps run in order and stop at the first failure. Receipts must be saved first,
            // because the doctor's share and the payment allocation are computed from the stored
            // record. The allocation call passes true, the same as FixPaymentAllocation.
            return await insertHelper.SaveReceipts(await Find(saved.OperationRecordId, clinicId), model.OperationRecordReceipts, clinicId, clinicUserId)
                && await ratioService.UpdateDoctorRatio(saved.OperationRecordId, clinicId, clinicUserId)
                && await editHelper.Payments(saved.OperationRecordId, clinicId, true) != null;
        }

        public override async Task<bool> Delete(int id, int clinicId, string clinicUserId)
        {
            // Receipt and return ids are read before the record is deleted. Their money
            // transactions are removed only once the delete has succeeded.
            var receipts = await db.Set<OperationRecordReceipt>().Where(r => r.OperationRecordId == id && r.ClinicId == clinicId).Select(r => r.OperationRecordReceiptId).ToListAsync();
            var returns = await db.Set<ReturnedOperationRecordReceipt>().Where(x => receipts.Contains(x.OperationRecordReceiptId)).Select(x => x.ReturnedOperationRecordReceiptId).ToListAsync();
            if (!await base.Delete(id, clinicId, clinicUserId))
                return false;
            foreach (var receiptId in receipts)
                await moneyHelper.Remove(MoneyTransactionTypeEnum.OperationRecordReceipt, receiptId, clinicId);
            foreach (var returnId in returns)
                await moneyHelper.Remove(MoneyTransactionTypeEnum.ReturnedOperationRecordReceipt, returnId, clinicId);
            return true;
        }

        public Task<SearchResponseViewModel> Search(OperationRecordSearchModel model, int clinicId, string clinicUserId)
        {
            // Within the same date, the higher id comes first, which keeps paging order stable.
            return Page(searchHelper.Filter(Query(clinicId), model).OrderByDescending(r => r.Date).ThenByDescending(r => r.OperationRecordId), model);
        }

        public async Task<OperationRecordTotalViewModel> SearchTotal(OperationRecordSearchModel model, int clinicId, string clinicUserId)
        {
            // Grouping on a constant sums all matching records in one query. With no match the
            // query yields null, and zero totals are returned.
            return await searchHelper.Filter(base.Query(clinicId), model).GroupBy(r => 1)
                .Select(g => new OperationRecordTotalViewModel { Price = g.Sum(r => r.Price), Discount = g.Sum(r => r.Discount), Paid = g.Sum(r => r.Paid) })
                .FirstOrDefaultAsync() ?? new OperationRecordTotalViewModel();
        }

        public async Task<OperationRecordViewModel> ChangeIsDoctorCase(int operationRecordId, bool isDoctorCase, int clinicId, string clinicUserId)
        {
            var record = await Find(operationRecordId, clinicId);
            if (record == null)
                return null;
            // Only the flag changes. Receipts, the doctor's share and payment allocation are left
            // as they are.
            record.IsDoctorCase = isDoctorCase;
            await db.SaveChangesAsync();
            return mapper.Map<OperationRecordViewModel>(record);
        }

        public async Task<string> ExportOperationRecordReport(OperationRecordSearchModel model, int clinicId, string clinicUserId, string lang)
        {
            // Rows are exported oldest first. The Arabic headers are used only when lang is
            // exactly "ar", and both header lists follow the order of the values in each row.
            var records = mapper.Map<List<OperationRecordViewModel>>(await searchHelper.Filter(Query(clinicId), model).OrderBy(r => r.Date).ToListAsync());
            return await fileHelper.WriteReport("OperationRecords.xls", lang == "ar" ? ["رقم", "التاريخ", "المريض", "العملية", "الطبيب", "السعر", "الخصم", "المدفوع", "المتبقي"]
                : ["No.", "Date", "Patient", "Operation", "Doctor", "Price", "Discount", "Paid", "Remaining"],
                records.Select(r => new object[] { r.OperationRecordId, r.Date, r.PatientFullName, r.OperationName, r.DoctorName, r.Price, r.Discount, r.Paid, r.Remaining }));
        }

        public Task<string> PrintOperationRecordLabel(int id, int clinicId, string clinicUserId)
        {
            return Print(id, "Label", clinicId);
        }

        public Task<string> PrintOperationRecordTicket(int id, int clinicId, string clinicUserId)
        {
            return Print(id, "Ticket", clinicId);
        }

        public Task<string> PrintOperationRecordReceipt(int id, int clinicId, string clinicUserId)
        {
            return Print(id, "Receipt", clinicId);
        }

        /// <summary>
        /// Builds a small HTML table for the record and returns what the file helper writes, or
        /// null if the record is not found. Every title gets number, patient, operation and date.
        /// "Ticket" adds doctor and nurse. "Receipt" adds price, discount, one row per receipt
        /// labelled by its date and payment method, then paid and remaining.
        /// </summary>
        private async Task<string> Print(int id, string title, int clinicId)
        {
            var r = await GetById(id, clinicId, null);
            if (r == null)
                return null;
            List<(string, object)> lines = [("No.", r.OperationRecordId), ("Patient", r.PatientFullName), ("Operation", r.OperationName), ("Date", r.Date)];
            if (title == "Ticket")
                lines.AddRange([("Doctor", r.DoctorName), ("Nurse", r.NurseName)]);
            if (title == "Receipt")
                lines.AddRange([("Price", r.Price), ("Discount", r.Discount), .. r.OperationRecordReceipts.Select(p => ($"{p.Date:d} {p.PaymentMethod}", (object)p.Amount)), ("Paid", r.Paid), ("Remaining", r.Remaining)]);
            // Both cells are HTML-encoded, so names containing markup characters print as text. A
            // null value prints as an empty cell.
            var rows = string.Concat(lines.Select(l => $"<tr><th>{WebUtility.HtmlEncode(l.Item1)}</th><td>{WebUtility.HtmlEncode(l.Item2?.ToString())}</td></tr>"));
            return await fileHelper.WriteFile($"{title}.html", $"<html><head><meta charset='utf-8' /></head><body><h3>{title}</h3><table>{rows}</table></body></html>");
        }

        public Task<OperationRecordPaymentsViewModel> GetPaymentsOfOperationRecord(int id, int clinicId, string clinicUserId)
        {
            // This passes false, where FixPaymentAllocation and Save pass true.
            return editHelper.Payments(id, clinicId, false);
        }

        public Task<OperationRecordPaymentsViewModel> FixPaymentAllocation(int operationRecordId, int clinicId, string clinicUserId)
        {
            return editHelper.Payments(operationRecordId, clinicId, true);
        }

        /// <summary>
        /// Creates, for each receipt, a return of whatever editHelper reports as still returnable,
        /// with null treated as 0. Receipts with nothing left are not saved and are left out of the
        /// result. For example, receipts with 100 and 0 returnable give one saved return of 100. A
        /// failed save returns null before commit, so none of the returns are kept.
        /// </summary>
        public async Task<List<ReturnedOperationRecordReceiptViewModel>> RefundFullProcedure(RefundFullProcedureModel model, int clinicId, string clinicUserId)
        {
            var record = await Find(model.OperationRecordId, clinicId);
            if (record == null)
                return null;
            await using var transaction = await db.Database.BeginTransactionAsync();
            var refunds = new List<ReturnedOperationRecordReceipt>();
            foreach (var receipt in record.OperationRecordReceipts)
            {
                var returned = new ReturnedOperationRecordReceipt { ClinicId = clinicId, OperationRecordReceiptId = receipt.OperationRecordReceiptId,
                    Amount = await editHelper.Returnable(receipt.OperationRecordReceiptId, clinicId) ?? 0 };
                if (returned.Amount > 0 && !await editHelper.SaveReturn(returned, clinicId, clinicUserId))
                    return null;
                refunds.Add(returned);
            }
            await transaction.CommitAsync();
            return mapper.Map<List<ReturnedOperationRecordReceiptViewModel>>(refunds.Where(r => r.Amount > 0));
        }
    }
}
