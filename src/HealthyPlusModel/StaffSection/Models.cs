/*
 * Entity classes for staff payroll. They cover staff members with a monthly salary and shift
 * hours, a ledger of money entries per member, daily attendance, monthly pay periods per branch, a
 * stored summary per member per period, and installment plans that ledger entries can point to.
 * The entry types split into ones that add to what the clinic owes and ones that take from it. A
 * summary row stores totals for earnings, deductions and installments, with Net stored beside
 * them, and a pay period is marked closed through IsClosed.
 */
namespace HealthyPlusModel.StaffSection
{
    /// <summary>
    /// Salary, Bonus and Advance add to what the clinic owes the member; Deduction, Installment
    /// and Payment (the cash handed over) take from it.
    /// </summary>
    public enum StaffLedgerEntryTypeEnum { Salary, Bonus, Deduction, Advance, Installment, Payment }

    public class Staff
    {
        public int StaffId { get; set; }
        public int ClinicId { get; set; }
        public int ClinicBranchId { get; set; }
        public string Name { get; set; }
        public string Job { get; set; }
        public decimal MonthlySalary { get; set; }
        /// <summary>
        /// StartTime and EndTime are times of day for the member's shift, not dates.
        /// </summary>
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }

    public class StaffLedgerEntry
    {
        public int StaffLedgerEntryId { get; set; }
        public int ClinicId { get; set; }
        public int StaffId { get; set; }
        public StaffLedgerEntryTypeEnum EntryType { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// Nullable, so an entry need not belong to an installment plan.
        /// </summary>
        public int? StaffInstallmentPlanId { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
    }

    public class StaffAttendance
    {
        public int StaffAttendanceId { get; set; }
        public int ClinicId { get; set; }
        public int StaffId { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Both are nullable, so an attendance row can record a check-in without a check-out, or
        /// neither.
        /// </summary>
        public TimeSpan? CheckIn { get; set; }
        public TimeSpan? CheckOut { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
    }

    public class StaffPayPeriod
    {
        public int StaffPayPeriodId { get; set; }
        public int ClinicId { get; set; }
        public int ClinicBranchId { get; set; }
        /// <summary>
        /// A period is identified by its Year and Month pair, together with its branch.
        /// </summary>
        public int Year { get; set; }
        public int Month { get; set; }
        public bool IsClosed { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }

    public class StaffPayPeriodSummary
    {
        public int StaffPayPeriodSummaryId { get; set; }
        public int ClinicId { get; set; }
        public int StaffPayPeriodId { get; set; }
        public int StaffId { get; set; }
        public Staff Staff { get; set; }
        /// <summary>
        /// Day counts and money totals are stored values on the row, not computed by this class.
        /// </summary>
        public int DaysWorked { get; set; }
        public int DaysAbsent { get; set; }
        public int DaysLate { get; set; }
        public decimal Earnings { get; set; }
        public decimal Deductions { get; set; }
        public decimal Installments { get; set; }
        public decimal Net { get; set; }
    }

    public class StaffInstallmentPlan
    {
        public int StaffInstallmentPlanId { get; set; }
        public int ClinicId { get; set; }
        public int StaffId { get; set; }
        public decimal Amount { get; set; }
        public int InstallmentCount { get; set; }
        /// <summary>
        /// Stored alongside Amount and InstallmentCount rather than computed from them by this
        /// class.
        /// </summary>
        public decimal InstallmentAmount { get; set; }
        public DateTime Date { get; set; }
        public DateTime StartMonth { get; set; }
        public string Note { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
