/*
 * Entity classes for patients and what is stored for each one: uploaded files, money transactions,
 * patient notes, reception notes, and a visa-type lookup. Rows reach their patient through
 * PatientId. PatientMoneyTransaction restricts deletes, so a patient with transactions can't be
 * removed. The two note types also carry navigations to their Clinic and to the ClinicUser who
 * created or last modified them. Most entities here carry CreatedId and CreatedDate audit fields,
 * along with nullable ModifiedId and ModifiedDate.
 */
using HealthyPlusCore.Enums;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.ClinicUserSection;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusModel.PatientSection
{
    public class Patient
    {
        public int PatientId { get; set; }
        public int ClinicId { get; set; }
        public string FullName { get; set; }
        public string FirstName { get; set; }
        public string FourthName { get; set; }
        public string SearchName { get; set; }
        public string Mobile { get; set; }
        public string Mobile2 { get; set; }
        public string Email { get; set; }
        public int? GenderId { get; set; }
        public string Address { get; set; }
        public string Note { get; set; }
        public DateTime? Birthdate { get; set; }
        /// <summary>
        /// Nullable, so a patient need not be linked to a company.
        /// </summary>
        public int? CompanyId { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Holds a hash; the plain password is not a field of this entity.
        /// </summary>
        public string PasswordHash { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }
    public class PatientFile
    {
        public int PatientFileId { get; set; }
        public int ClinicId { get; set; }
        public int PatientId { get; set; }
        /// <summary>
        /// Nullable, so a file can belong to the patient without being tied to an operation record.
        /// </summary>
        public int? OperationRecordId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        /// <summary>
        /// BackupPath is kept apart from Path, so a file can hold two locations.
        /// </summary>
        public string BackupPath { get; set; }
        /// <summary>
        /// Nullable, so a file row can carry no provider value.
        /// </summary>
        public FileStorageProviderEnum? FileStorageProviderId { get; set; }
        public long FileSize { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }
    public class PatientMoneyTransaction
    {
        public int PatientMoneyTransactionId { get; set; }
        public int ClinicId { get; set; }
        public int ClinicBranchId { get; set; }
        /// <summary>
        /// Nullable, so a transaction can be recorded without a locker.
        /// </summary>
        public int? ClinicLockerId { get; set; }
        public int PatientId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public Patient Patient { get; set; }
        /// <summary>
        /// Stored separately from PaymentMethod: the transaction type and the way the money moved
        /// are two different enum values.
        /// </summary>
        public MoneyTransactionTypeEnum TransactionType { get; set; }
        public PaymentMethodEnum PaymentMethod { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }
    public class PatientNote
    {
        public int PatientNoteId { get; set; }
        public int ClinicId { get; set; }
        public Clinic Clinic { get; set; }
        public int PatientId { get; set; }
        public Patient Patient { get; set; }
        public string Note { get; set; }
        public string CreatedId { get; set; }
        /// <summary>
        /// EF Core pairs Created with CreatedId by the navigation-name-plus-Id convention, and it
        /// pairs Modified with ModifiedId the same way.
        /// </summary>
        public ClinicUser Created { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public ClinicUser Modified { get; set; }
        /// <summary>
        /// Nullable together with ModifiedId, so a note that was never edited has no modifier.
        /// </summary>
        public DateTime? ModifiedDate { get; set; }
    }
    public class PatientVisaType
    {
        public int PatientVisaTypeId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class ReceptionNote
    {
        public int ReceptionNoteId { get; set; }
        public int ClinicId { get; set; }
        public Clinic Clinic { get; set; }
        public int PatientId { get; set; }
        public Patient Patient { get; set; }
        public string Note { get; set; }
        public string CreatedId { get; set; }
        /// <summary>
        /// Pairs with CreatedId, and Modified with ModifiedId, by the same naming convention used
        /// by PatientNote.
        /// </summary>
        public ClinicUser Created { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public ClinicUser Modified { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }
}
