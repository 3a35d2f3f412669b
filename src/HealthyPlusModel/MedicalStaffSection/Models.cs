/*
 * Entity classes for a clinic's doctors and nurses and the data attached to each doctor: money
 * transactions, the doctor's share of operations, time spent per operation, and weekly working
 * hours with date-specific exceptions. Child rows reach their doctor through DoctorId, and
 * DoctorMoneyTransaction restricts deletes so a doctor with transactions can't be removed. Working
 * time is a weekly pattern per branch (Day, From, To), and DoctorWorkingTimeException rows hang
 * under one pattern row through DoctorWorkingTimeId, each for a single Date.
 */
using HealthyPlusCore.Enums;
using HealthyPlusModel.OperationSection;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusModel.MedicalStaffSection
{
    public class Doctor
    {
        public int DoctorId { get; set; }
        public int ClinicId { get; set; }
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
        public string UserName { get; set; }
        /// <summary>
        /// Holds a hash; the plain password is not a field of this entity.
        /// </summary>
        public string PasswordHash { get; set; }
    }
    public class DoctorMoneyTransaction
    {
        public int DoctorMoneyTransactionId { get; set; }
        public int ClinicId { get; set; }
        public int ClinicBranchId { get; set; }
        /// <summary>
        /// Nullable, so a transaction can be recorded without a locker.
        /// </summary>
        public int? ClinicLockerId { get; set; }
        public int DoctorId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public Doctor Doctor { get; set; }
        public decimal Amount { get; set; }
        public PaymentMethodEnum PaymentMethod { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        /// <summary>
        /// ModifiedId and ModifiedDate are nullable, so a row that was never edited can leave them
        /// empty, while CreatedDate always has a value.
        /// </summary>
        public DateTime? ModifiedDate { get; set; }
    }
    public class DoctorOperationRatio
    {
        public int DoctorOperationRatioId { get; set; }
        public int ClinicId { get; set; }
        public int DoctorId { get; set; }
        public Doctor Doctor { get; set; }
        /// <summary>
        /// OperationId and OperationCategoryId are both nullable, so a ratio row can point at a
        /// single operation, at a whole category, or at either one.
        /// </summary>
        public int? OperationId { get; set; }
        public Operation Operation { get; set; }
        public int? OperationCategoryId { get; set; }
        public OperationCategory OperationCategory { get; set; }
        /// <summary>
        /// Marks whether Ratio is a percentage rather than a fixed amount.
        /// </summary>
        public bool IsPercentage { get; set; }
        public decimal Ratio { get; set; }
    }
    public class DoctorOperationTime
    {
        public int DoctorOperationTimeId { get; set; }
        public int ClinicId { get; set; }
        public int DoctorId { get; set; }
        public Doctor Doctor { get; set; }
        public int OperationId { get; set; }
        public int Time { get; set; }
    }
    public class DoctorWorkingTime
    {
        public int DoctorWorkingTimeId { get; set; }
        public int ClinicId { get; set; }
        public int ClinicBranchId { get; set; }
        public int DoctorId { get; set; }
        public Doctor Doctor { get; set; }
        public DayOfWeek Day { get; set; }
        public TimeSpan From { get; set; }
        public TimeSpan To { get; set; }
        /// <summary>
        /// Not initialized, so it stays null until it is assigned or loaded.
        /// </summary>
        public List<DoctorWorkingTimeException> DoctorWorkingTimeException { get; set; }
    }
    public class DoctorWorkingTimeException
    {
        public int DoctorWorkingTimeExceptionId { get; set; }
        public int DoctorWorkingTimeId { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// From and To are nullable, so an exception can carry no hours for its Date.
        /// </summary>
        public TimeSpan? From { get; set; }
        public TimeSpan? To { get; set; }
    }
    public class Nurse
    {
        public int NurseId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        public string Notes { get; set; }
    }
    public class SV_DoctorMoneyTransaction { }
}
