/*
 * Defines the doctor and nurse shapes: profiles, login requests, working times with dated
 * exceptions, per-operation times and ratios, and money transactions with their search filters.
 * SV_DoctorMoneyTransactionViewModel is a balance row for one doctor, and its Remaining is
 * computed from Dues and Paid on each read. Working-time rows nest their exceptions, and each
 * search model adds optional keys to BaseSearchModel.
 */
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;

namespace ClinicModel.MedicalStaffSection
{
    public class ChangeDoctorLoginCreditional
    {
        public int DoctorId { get; set; }
        public string Password { get; set; }
    }
    public class DoctorMoneyTransactionSearchModel : BaseSearchModel
    {
        public int? DoctorId { get; set; }
        public int? ClinicBranchId { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
    }
    public class DoctorMoneyTransactionViewModel
    {
        public int DoctorMoneyTransactionId { get; set; }
        public int ClinicBranchId { get; set; }
        public int? ClinicLockerId { get; set; }
        public int DoctorId { get; set; }
        public decimal Amount { get; set; }
        public PaymentMethodEnum PaymentMethod { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
    }
    public class DoctorOperationRatioSearchModel : BaseSearchModel
    {
        public int? DoctorId { get; set; }
        public int? OperationId { get; set; }
        public int? OperationCategoryId { get; set; }
    }
    public class DoctorOperationRatioViewModel
    {
        public int DoctorOperationRatioId { get; set; }
        public int DoctorId { get; set; }
        /// <summary>
        /// OperationId and OperationCategoryId are both nullable, so a ratio row can name an
        /// operation, a category, or neither; this type does not enforce which.
        /// </summary>
        public int? OperationId { get; set; }
        public int? OperationCategoryId { get; set; }
        /// <summary>
        /// IsPercentage is a flag stored next to Ratio, and Ratio itself is an unconstrained
        /// decimal.
        /// </summary>
        public bool IsPercentage { get; set; }
        public decimal Ratio { get; set; }
        public string OPName { get; set; }
        public string OPCategoryName { get; set; }
    }
    public class DoctorOperationTimeSearchModel : BaseSearchModel
    {
        public int? DoctorId { get; set; }
        public int? OperationId { get; set; }
    }
    public class DoctorOperationTimeViewModel
    {
        public int DoctorOperationTimeId { get; set; }
        public int DoctorId { get; set; }
        public int OperationId { get; set; }
        /// <summary>
        /// Time is a plain int, and this type states no unit for it.
        /// </summary>
        public int Time { get; set; }
    }
    public class DoctorSearchModel : BaseSearchModel
    {
        public string Name { get; set; }
        public string Mobile { get; set; }
    }
    public class DoctorViewModel
    {
        public int DoctorId { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        public int? GenderId { get; set; }
        public string Email { get; set; }
        public string Telephone { get; set; }
        public DateTime? Birthdate { get; set; }
        public string Degree { get; set; }
        public string Notes { get; set; }
        public int? CountryId { get; set; }
        public int? StateId { get; set; }
        public int? TownId { get; set; }
        public int? TownshipId { get; set; }
        public string Address { get; set; }
        public bool ShowPatientNumber { get; set; }
    }
    public class DoctorWorkingTimeExceptionViewModel
    {
        public int DoctorWorkingTimeExceptionId { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// From and To are nullable on an exception, so an entry can carry a date without times. On
        /// the weekly row, From and To are required.
        /// </summary>
        public TimeSpan? From { get; set; }
        public TimeSpan? To { get; set; }
    }
    public class DoctorWorkingTimeSearchModel : BaseSearchModel
    {
        public int? DoctorId { get; set; }
        public int? ClinicBranchId { get; set; }
    }
    public class DoctorWorkingTimeViewModel
    {
        public int DoctorWorkingTimeId { get; set; }
        public int ClinicBranchId { get; set; }
        public int DoctorId { get; set; }
        /// <summary>
        /// Day uses System.DayOfWeek, where Sunday is 0 and Saturday is 6.
        /// </summary>
        public DayOfWeek Day { get; set; }
        public TimeSpan From { get; set; }
        public TimeSpan To { get; set; }
        /// <summary>
        /// Not initialised, so it is null until a caller or serializer assigns a list.
        /// </summary>
        public List<DoctorWorkingTimeExceptionViewModel> DoctorWorkingTimeException { get; set; }
    }
    public class NurseSearchModel : BaseSearchModel
    {
        public string Name { get; set; }
    }
    public class NurseViewModel
    {
        public int NurseId { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        public string Notes { get; set; }
    }
    public class SV_DoctorMoneyTransactionViewModel
    {
        public int DoctorId { get; set; }
        public string DoctorName { get; set; }
        public decimal Dues { get; set; }
        public decimal Paid { get; set; }
        /// <summary>
        /// Computed on each read and never stored. For example, Dues 500 and Paid 200 give 300, and
        /// Dues 500 and Paid 600 give -100, because nothing clamps the result.
        /// </summary>
        public decimal Remaining => Dues - Paid;
    }
    public class SetDoctorLoginCreditional
    {
        public int DoctorId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
