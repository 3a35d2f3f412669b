/*
 * Manages clinic staff and their pay: staff records tied to a branch, a running ledger per person,
 * attendance imports, monthly pay periods per branch and installment plans for advances. Ledger
 * entries are created through Post, which only adds them to the context, so each caller decides
 * when to save. Summarize serves both the month preview and pay-period closing. The preview only
 * computes, while closing also posts the month's salary and due installments and stores one
 * summary per staff member of the branch. A plan books its amount as an Advance, and Installment
 * entries linked to the plan repay it.
 */
using AutoMapper;
using ClinicModel.StaffSection;
using ClinicService.ClinicSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.StaffSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.StaffSection
{
    public interface IStaffService : IBaseBusinessService<Staff, StaffViewModel>
    {
        Task<SearchResponseViewModel> Search(StaffSearchModel model, int clinicId, string clinicUserId);
        Task<List<StaffViewModel>> SearchByTerm(string term, string includeIds, int clinicId, string clinicUserId);
        Task<StaffLedgerViewModel> GetLedger(int staffId, int? year, int? month, int clinicId, string clinicUserId);
        Task<StaffLedgerEntryViewModel> AddLedgerEntry(StaffAddLedgerEntryModel model, int clinicId, string clinicUserId);
        Task<StaffMonthSummaryViewModel> GetMonthSummary(int staffId, int year, int month, int clinicId, string clinicUserId);
        Task<StaffAttendanceImportViewModel> ImportAttendance(StaffAttendanceImportModel model, int clinicId, string clinicUserId);
        Task<StaffPayPeriodViewModel> OpenPayPeriod(StaffOpenPayPeriodModel model, int clinicId, string clinicUserId);
        Task<List<StaffPayPeriodViewModel>> GetPayPeriods(int? year, int? clinicBranchId, int clinicId, string clinicUserId);
        Task<StaffPayPeriodViewModel> ClosePayPeriod(StaffClosePayPeriodModel model, int clinicId, string clinicUserId);
        Task<List<StaffMonthSummaryViewModel>> GetPayPeriodSummaries(int staffPayPeriodId, int clinicId, string clinicUserId);
        Task<StaffInstallmentPlanViewModel> CreateInstallmentPlan(StaffCreateInstallmentPlanModel model, int clinicId, string clinicUserId);
        Task<List<StaffInstallmentPlanViewModel>> GetInstallmentPlans(int staffId, int clinicId, string clinicUserId);
    }

    public class StaffService(ClinicDbContext db, IMapper mapper, IMoneyTransactionHelper money) : BaseBusinessService<Staff, StaffViewModel>(db, mapper), IStaffService
    {
        /// <summary>
        /// Sign of an entry in the running balance: Salary, Bonus and Advance raise it, and every
        /// other type lowers it. Example: Salary 1000 then Payment 600 leaves 400.
        /// </summary>
        private static decimal Signed(StaffLedgerEntry e) =>
            e.EntryType is StaffLedgerEntryTypeEnum.Salary or StaffLedgerEntryTypeEnum.Bonus or StaffLedgerEntryTypeEnum.Advance ? e.Amount : -e.Amount;

        private Task<bool> BranchOfClinic(int clinicBranchId, int clinicId) => db.Set<ClinicBranch>().AnyAsync(b => b.ClinicBranchId == clinicBranchId && b.ClinicId == clinicId);

        /// <summary>
        /// Insert and Edit return null without saving when the staff member's branch is not one of
        /// the clinic's branches.
        /// </summary>
        public override async Task<StaffViewModel> Insert(StaffViewModel model, int clinicId, string clinicUserId) =>
            await BranchOfClinic(model.ClinicBranchId, clinicId) ? await base.Insert(model, clinicId, clinicUserId) : null;

        public override async Task<StaffViewModel> Edit(StaffViewModel model, int clinicId, string clinicUserId) =>
            await BranchOfClinic(model.ClinicBranchId, clinicId) ? await base.Edit(model, clinicId, clinicUserId) : null;

        /// <summary>
        /// Name and Job match case-insensitively as substrings, each null filter is skipped, and
        /// Page pages the name-ordered result with the same model.
        /// </summary>
        public Task<SearchResponseViewModel> Search(StaffSearchModel model, int clinicId, string clinicUserId) =>
            Page(Query(clinicId).Where(s => (model.Name == null || s.Name.ToLower().Contains(model.Name.ToLower())) && (model.Job == null || s.Job.ToLower().Contains(model.Job.ToLower()))
                && (model.ClinicBranchId == null || s.ClinicBranchId == model.ClinicBranchId)).OrderBy(s => s.Name), model);

        public async Task<List<StaffViewModel>> SearchByTerm(string term, string includeIds, int clinicId, string clinicUserId)
        {
            // Staff whose ids appear in includeIds are returned even when their name does not
            // match. A null or empty term matches every name.
            var ids = Ids(includeIds) ?? [];
            term = (term ?? "").ToLower();
            return mapper.Map<List<StaffViewModel>>(await Query(clinicId).Where(s => s.Name.ToLower().Contains(term) || ids.Contains(s.StaffId)).OrderBy(s => s.Name).ToListAsync());
        }

        public async Task<StaffLedgerViewModel> GetLedger(int staffId, int? year, int? month, int clinicId, string clinicUserId)
        {
            var staff = await Find(staffId, clinicId);
            if (staff == null)
                return null;
            // With no year the range is the whole history, a year alone spans its twelve months,
            // and a year and month span that month. For example, month 12 runs from the 1st of
            // December to the 1st of the next January. A month given without a year is ignored.
            var from = year == null ? DateTime.MinValue : new DateTime(year.Value, month ?? 1, 1);
            var to = year == null ? DateTime.MaxValue : from.AddMonths(month == null ? 12 : 1);
            // Entries before the range are loaded too so they can be folded into OpeningBalance.
            // Ordering by id after date keeps the running balance stable for entries on the same
            // day.
            var entries = await db.Set<StaffLedgerEntry>().Where(e => e.StaffId == staffId && e.Date < to).OrderBy(e => e.Date).ThenBy(e => e.StaffLedgerEntryId).ToListAsync();
            var ledger = new StaffLedgerViewModel { StaffId = staffId, Name = staff.Name, OpeningBalance = entries.Where(e => e.Date < from).Sum(Signed), Entries = new() };
            ledger.Balance = ledger.OpeningBalance;
            foreach (var entry in entries.Where(e => e.Date >= from))
            {
                var row = mapper.Map<StaffLedgerEntryViewModel>(entry);
                row.Balance = ledger.Balance += Signed(entry);
                ledger.Entries.Add(row);
            }
            return ledger;
        }

        /// <summary>
        /// Adds a ledger entry to the context without saving, taking its ClinicId from the staff
        /// record; callers save it themselves.
        /// </summary>
        private StaffLedgerEntry Post(Staff staff, StaffLedgerEntryTypeEnum type, decimal amount, DateTime date, string note, string clinicUserId,
            int? planId = null) =>
            db.Add(new StaffLedgerEntry { ClinicId = staff.ClinicId, StaffId = staff.StaffId, EntryType = type, Amount = amount, Date = date, Note = note, StaffInstallmentPlanId = planId, CreatedId = clinicUserId, CreatedDate = DateTime.Now }).Entity;

        public async Task<StaffLedgerEntryViewModel> AddLedgerEntry(StaffAddLedgerEntryModel model, int clinicId, string clinicUserId)
        {
            var staff = await Find(model.StaffId, clinicId);
            if (staff == null)
                return null;
            // When the money helper returns null, the method returns before the commit, and
            // disposing the uncommitted transaction rolls back the ledger row saved below.
            using var transaction = await db.Database.BeginTransactionAsync();
            var entry = Post(staff, model.EntryType, model.Amount, model.Date ?? DateTime.Now, model.Note, clinicUserId);
            // Saving first assigns StaffLedgerEntryId, which the money transaction uses as its
            // source id.
            await db.SaveChangesAsync();
            // Only Payment entries move money: they are recorded as a StaffPayment with the amount
            // negated, in the staff member's branch and the model's locker.
            if (entry.EntryType == StaffLedgerEntryTypeEnum.Payment
                && await money.Add(MoneyTransactionTypeEnum.StaffPayment, entry.StaffLedgerEntryId, -entry.Amount, model.PaymentMethod, staff.ClinicBranchId,
                    model.ClinicLockerId, entry.Date, clinicId, clinicUserId, entry.Note) == null)
                return null;
            await transaction.CommitAsync();
            return mapper.Map<StaffLedgerEntryViewModel>(entry);
        }

        /// <summary>
        /// Computes one staff member's month starting at from, which callers pass as the first of a
        /// month. With postBy set, as when closing, it also posts Salary and due Installment
        /// entries dated the month's last day. These are only added to the context, so the queries
        /// below do not return them. The totals count them instead through due and through the
        /// MonthlySalary fallback, which applies when no saved Salary entry falls in the month.
        /// </summary>
        private async Task<StaffPayPeriodSummary> Summarize(Staff staff, DateTime from, string postBy = null)
        {
            var to = from.AddMonths(1);
            if (postBy != null)
                Post(staff, StaffLedgerEntryTypeEnum.Salary, staff.MonthlySalary, to.AddDays(-1), $"{from:yyyy-MM}", postBy);
            var days = await db.Set<StaffAttendance>().Where(a => a.StaffId == staff.StaffId && a.Date >= from && a.Date < to).ToListAsync();
            var entries = await db.Set<StaffLedgerEntry>().Where(e => e.StaffId == staff.StaffId).ToListAsync();
            var monthEntries = entries.Where(e => e.Date >= from && e.Date < to).ToList();
            decimal Sum(StaffLedgerEntryTypeEnum type) => monthEntries.Where(e => e.EntryType == type).Sum(e => e.Amount);
            // due starts with the installments already booked in this month against a plan.
            var due = monthEntries.Where(e => e.EntryType == StaffLedgerEntryTypeEnum.Installment && e.StaffInstallmentPlanId != null).Sum(e => e.Amount);
            foreach (var plan in await db.Set<StaffInstallmentPlan>().Where(p => p.StaffId == staff.StaffId && p.StartMonth < to).ToListAsync())
            {
                var paid = entries.Where(e => e.StaffInstallmentPlanId == plan.StaffInstallmentPlanId && e.EntryType == StaffLedgerEntryTypeEnum.Installment)
                    .ToList();
                // left is the next installment, capped by what the plan still owes. Example: 1000
                // in installments of 333.34 with 666.68 paid gives min(333.34, 333.32) = 333.32.
                var left = Math.Min(plan.InstallmentAmount, plan.Amount - paid.Sum(e => e.Amount));
                // A plan adds to due only when none of its installments falls in this month, so a
                // month never counts one plan twice, and a fully repaid plan adds nothing.
                if (paid.All(e => e.Date < from || e.Date >= to) && left > 0)
                {
                    due += left;
                    if (postBy != null)
                        Post(staff, StaffLedgerEntryTypeEnum.Installment, left, to.AddDays(-1), plan.Note, postBy, plan.StaffInstallmentPlanId);
                }
            }
            // An absent day is one without a check-in. A null CheckIn compares false against
            // StartTime, so absent days never count as late. Advance and Payment entries do not
            // enter the summary.
            var summary = new StaffPayPeriodSummary
            {
                ClinicId = staff.ClinicId, StaffId = staff.StaffId, Staff = staff, DaysWorked = days.Count(d => d.CheckIn != null), DaysAbsent = days.Count(d => d.CheckIn == null), DaysLate = days.Count(d => d.CheckIn > staff.StartTime),
                Earnings = (monthEntries.Any(e => e.EntryType == StaffLedgerEntryTypeEnum.Salary) ? Sum(StaffLedgerEntryTypeEnum.Salary) : staff.MonthlySalary)
                    + Sum(StaffLedgerEntryTypeEnum.Bonus),
                Deductions = Sum(StaffLedgerEntryTypeEnum.Deduction),
                Installments = due
            };
            // Example: earnings 1000, deductions 100 and installments 333.34 give a Net of 566.66.
            summary.Net = summary.Earnings - summary.Deductions - summary.Installments;
            return summary;
        }

        public async Task<StaffMonthSummaryViewModel> GetMonthSummary(int staffId, int year, int month, int clinicId, string clinicUserId)
        {
            var staff = await Find(staffId, clinicId);
            // The preview posts nothing and its summary is never added to the context. An invalid
            // year or month throws from the DateTime constructor.
            return staff == null ? null : mapper.Map<StaffMonthSummaryViewModel>(await Summarize(staff, new DateTime(year, month, 1)));
        }

        public async Task<StaffAttendanceImportViewModel> ImportAttendance(StaffAttendanceImportModel model, int clinicId, string clinicUserId)
        {
            var result = new StaffAttendanceImportViewModel();
            var staffIds = await Query(clinicId).Select(s => s.StaffId).ToListAsync();
            // seen catches repeats of a staff member and calendar day within this upload. Days
            // already stored are caught by the database check that follows.
            var seen = new HashSet<(int, DateTime)>();
            for (var i = 0; i < model.Rows.Count; i++)
            {
                var row = model.Rows[i];
                // Checks run in order, and the first one that fails gives the reason. A row with
                // neither check-in nor check-out is accepted as an absent day. A missing check-out
                // passes the order check because comparing with null is false. When seen already
                // holds the day, the database is not queried.
                var reason = !staffIds.Contains(row.StaffId) ? "unknown staff member"
                    : row.CheckIn == null && row.CheckOut != null ? "check-out without check-in"
                    : row.CheckOut < row.CheckIn ? "check-out before check-in"
                    : !seen.Add((row.StaffId, row.Date.Date)) || await db.Set<StaffAttendance>().AnyAsync(a => a.StaffId == row.StaffId && a.Date == row.Date.Date) ? "day already imported"
                    : null;
                if (reason != null)
                {
                    // Skipped rows report 1-based positions in the upload.
                    result.Skipped.Add(new StaffAttendanceSkippedRowViewModel { Row = i + 1, Reason = reason });
                    continue;
                }
                db.Add(new StaffAttendance { ClinicId = clinicId, StaffId = row.StaffId, Date = row.Date.Date, CheckIn = row.CheckIn, CheckOut = row.CheckOut, CreatedId = clinicUserId, CreatedDate = DateTime.Now });
                result.Imported++;
            }
            // All accepted rows are saved together, and an upload with no valid rows saves nothing
            // and reports zero imported.
            await db.SaveChangesAsync();
            return result;
        }

        public async Task<StaffPayPeriodViewModel> OpenPayPeriod(StaffOpenPayPeriodModel model, int clinicId, string clinicUserId)
        {
            // A branch may have only one open period at a time and only one period per year and
            // month, closed or not.
            if (!await BranchOfClinic(model.ClinicBranchId, clinicId)
                || await db.Set<StaffPayPeriod>().AnyAsync(p => p.ClinicBranchId == model.ClinicBranchId && (!p.IsClosed || p.Year == model.Year && p.Month == model.Month)))
                return null;
            var period = new StaffPayPeriod { ClinicId = clinicId, ClinicBranchId = model.ClinicBranchId, Year = model.Year, Month = model.Month, CreatedId = clinicUserId, CreatedDate = DateTime.Now };
            db.Add(period);
            await db.SaveChangesAsync();
            return mapper.Map<StaffPayPeriodViewModel>(period);
        }

        public async Task<List<StaffPayPeriodViewModel>> GetPayPeriods(int? year, int? clinicBranchId, int clinicId, string clinicUserId) =>
            mapper.Map<List<StaffPayPeriodViewModel>>(await db.Set<StaffPayPeriod>().Where(p => p.ClinicId == clinicId && (year == null || p.Year == year) && (clinicBranchId == null || p.ClinicBranchId == clinicBranchId))
                .OrderByDescending(p => p.Year).ThenByDescending(p => p.Month).ToListAsync());

        public async Task<StaffPayPeriodViewModel> ClosePayPeriod(StaffClosePayPeriodModel model, int clinicId, string clinicUserId)
        {
            // Only an open period of this clinic can be closed; otherwise null is returned and
            // nothing changes.
            var period = await db.Set<StaffPayPeriod>().FirstOrDefaultAsync(p => p.StaffPayPeriodId == model.StaffPayPeriodId && p.ClinicId == clinicId && !p.IsClosed);
            if (period == null)
                return null;
            // Summaries are built with postBy set, so salary and due installments reach the ledger
            // as part of the close.
            foreach (var staff in await Query(clinicId).Where(s => s.ClinicBranchId == period.ClinicBranchId).ToListAsync())
            {
                var summary = await Summarize(staff, new DateTime(period.Year, period.Month, 1), clinicUserId);
                summary.StaffPayPeriodId = period.StaffPayPeriodId;
                db.Add(summary);
            }
            period.IsClosed = true;
            Stamp(db.Entry(period), "Modified", clinicUserId);
            // One save stores the posted entries, the summaries and the closed flag together.
            await db.SaveChangesAsync();
            return mapper.Map<StaffPayPeriodViewModel>(period);
        }

        public async Task<List<StaffMonthSummaryViewModel>> GetPayPeriodSummaries(int staffPayPeriodId, int clinicId, string clinicUserId) =>
            mapper.Map<List<StaffMonthSummaryViewModel>>(await db.Set<StaffPayPeriodSummary>().Include(s => s.Staff)
                .Where(s => s.StaffPayPeriodId == staffPayPeriodId && s.ClinicId == clinicId).OrderBy(s => s.Staff.Name).ToListAsync());

        public async Task<StaffInstallmentPlanViewModel> CreateInstallmentPlan(StaffCreateInstallmentPlanModel model, int clinicId, string clinicUserId)
        {
            var staff = await Find(model.StaffId, clinicId);
            if (staff == null)
                return null;
            var date = model.Date ?? DateTime.Now;
            // Unless given, repayment starts in the month after the plan's date, and StartMonth is
            // kept as the first of that month.
            var start = model.StartMonth ?? date.AddMonths(1);
            // InstallmentAmount rounds the share up to whole cents, so the installments never fall
            // short of Amount, and Summarize trims the last one. Example: 1000 over 3 gives
            // 333.34. An InstallmentCount of zero throws DivideByZeroException.
            var plan = new StaffInstallmentPlan
            {
                ClinicId = clinicId, StaffId = staff.StaffId, Amount = model.Amount, InstallmentCount = model.InstallmentCount, InstallmentAmount = Math.Ceiling(model.Amount * 100 / model.InstallmentCount) / 100,
                Date = date, StartMonth = new DateTime(start.Year, start.Month, 1), Note = model.Note, CreatedId = clinicUserId, CreatedDate = DateTime.Now
            };
            db.Add(plan);
            // The plan is saved first so that its generated id can link the Advance entry, which a
            // second save stores.
            await db.SaveChangesAsync();
            Post(staff, StaffLedgerEntryTypeEnum.Advance, plan.Amount, date, plan.Note, clinicUserId, plan.StaffInstallmentPlanId);
            await db.SaveChangesAsync();
            var vm = mapper.Map<StaffInstallmentPlanViewModel>(plan);
            vm.Remaining = plan.Amount;
            return vm;
        }

        public async Task<List<StaffInstallmentPlanViewModel>> GetInstallmentPlans(int staffId, int clinicId, string clinicUserId)
        {
            // Paid totals come from Installment entries grouped by plan, and plans with none get 0
            // through GetValueOrDefault.
            var paid = await db.Set<StaffLedgerEntry>()
                .Where(e => e.StaffId == staffId && e.EntryType == StaffLedgerEntryTypeEnum.Installment && e.StaffInstallmentPlanId != null)
                .GroupBy(e => e.StaffInstallmentPlanId).ToDictionaryAsync(g => g.Key.Value, g => g.Sum(e => e.Amount));
            var plans = mapper.Map<List<StaffInstallmentPlanViewModel>>(await db.Set<StaffInstallmentPlan>().Where(p => p.StaffId == staffId && p.ClinicId == clinicId).OrderBy(p => p.Date).ToListAsync());
            foreach (var plan in plans)
            {
                plan.Paid = paid.GetValueOrDefault(plan.StaffInstallmentPlanId);
                plan.Remaining = plan.Amount - plan.Paid;
            }
            return plans;
        }
    }
}
