using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel.StaffSection;

namespace ClinicModel.StaffSection
{
    public class StaffViewModel
    {
        public int StaffId { get; set; }
        public int ClinicBranchId { get; set; }
        public string Name { get; set; }
        public string Job { get; set; }
        public decimal MonthlySalary { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
    }

    public class StaffSearchModel : BaseSearchModel
    {
        public string Name { get; set; }
        public string Job { get; set; }
        public int? ClinicBranchId { get; set; }
    }

    public class StaffAddLedgerEntryModel
    {
        public int StaffId { get; set; }
        public StaffLedgerEntryTypeEnum EntryType { get; set; }
        public decimal Amount { get; set; }
        public DateTime? Date { get; set; }
        public string Note { get; set; }
        public PaymentMethodEnum PaymentMethod { get; set; }
        public int? ClinicLockerId { get; set; }
    }

    public class StaffLedgerEntryViewModel
    {
        public int StaffLedgerEntryId { get; set; }
        public StaffLedgerEntryTypeEnum EntryType { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
        public int? StaffInstallmentPlanId { get; set; }
        public decimal Balance { get; set; }
    }

    public class StaffLedgerViewModel
    {
        public int StaffId { get; set; }
        public string Name { get; set; }
        public decimal OpeningBalance { get; set; }
        public decimal Balance { get; set; }
        public List<StaffLedgerEntryViewModel> Entries { get; set; }
    }

    public class StaffMonthSummaryViewModel
    {
        public int StaffId { get; set; }
        public string StaffName { get; set; }
        public int DaysWorked { get; set; }
        public int DaysAbsent { get; set; }
        public int DaysLate { get; set; }
        public decimal Earnings { get; set; }
        public decimal Deductions { get; set; }
        public decimal Installments { get; set; }
        public decimal Net { get; set; }
    }

    /// <summary>
    /// One member's day: a day with no check-in is an absence.
    /// </summary>
    public class StaffAttendanceRowModel
    {
        public int StaffId { get; set; }
        public DateTime Date { get; set; }
        public TimeSpan? CheckIn { get; set; }
        public TimeSpan? CheckOut { get; set; }
    }

    public class StaffAttendanceImportModel
    {
        public List<StaffAttendanceRowModel> Rows { get; set; } = new();
    }

    public class StaffAttendanceSkippedRowViewModel
    {
        public int Row { get; set; }
        public string Reason { get; set; }
    }

    public class StaffAttendanceImportViewModel
    {
        public int Imported { get; set; }
        public List<StaffAttendanceSkippedRowViewModel> Skipped { get; set; } = new();
    }

    public class StaffOpenPayPeriodModel
    {
        public int ClinicBranchId { get; set; }
        public int Year { get; set; }
        public int Month { get; set; }
    }

    public class StaffClosePayPeriodModel
    {
        public int StaffPayPeriodId { get; set; }
    }

    public class StaffPayPeriodViewModel
    {
        public int StaffPayPeriodId { get; set; }
        public int ClinicBranchId { get; set; }
        public int Year { get; set; }
        public int Month { get; set; }
        public bool IsClosed { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }

    /// <summary>
    /// An advance of Amount paid back in InstallmentCount monthly installments from the month of
    /// StartMonth (the month after Date when not given).
    /// </summary>
    public class StaffCreateInstallmentPlanModel
    {
        public int StaffId { get; set; }
        public decimal Amount { get; set; }
        public int InstallmentCount { get; set; }
        public DateTime? Date { get; set; }
        public DateTime? StartMonth { get; set; }
        public string Note { get; set; }
    }

    public class StaffInstallmentPlanViewModel
    {
        public int StaffInstallmentPlanId { get; set; }
        public int StaffId { get; set; }
        public decimal Amount { get; set; }
        public int InstallmentCount { get; set; }
        public decimal InstallmentAmount { get; set; }
        public DateTime Date { get; set; }
        public DateTime StartMonth { get; set; }
        public string Note { get; set; }
        public decimal Paid { get; set; }
        public decimal Remaining { get; set; }
    }
}
