/*
 * Defines the patient shapes: the profile, login requests, notes and reception notes with audit
 * fields, money transactions with a search filter, file search and visa types. Note rows keep a
 * required creation date and a nullable modified date, so a note can carry creation details alone.
 */
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;

namespace ClinicModel.PatientSection
{
    public class ChangePatientLoginCreditional
    {
        public int PatientId { get; set; }
        public string Password { get; set; }
    }
    public class PatientFileSearchModel : BaseSearchModel
    {
        public int? PatientId { get; set; }
        public int? OperationRecordId { get; set; }
        /// <summary>
        /// Name sits beside the nullable record and patient keys as one more optional criterion.
        /// </summary>
        public string Name { get; set; }
    }
    public class PatientMoneyTransactionSearchModel : BaseSearchModel
    {
        public int? PatientId { get; set; }
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
        /// <summary>
        /// A nullable enum filter, so the search can leave the transaction type unset.
        /// </summary>
        public MoneyTransactionTypeEnum? TransactionType { get; set; }
    }
    public class PatientMoneyTransactionViewModel
    {
        public int PatientMoneyTransactionId { get; set; }
        public int ClinicBranchId { get; set; }
        public int? ClinicLockerId { get; set; }
        public int PatientId { get; set; }
        public MoneyTransactionTypeEnum TransactionType { get; set; }
        public PaymentMethodEnum PaymentMethod { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
    }
    public class PatientNoteViewModel
    {
        public int PatientNoteId { get; set; }
        public int PatientId { get; set; }
        public string Note { get; set; }
        public DateTime CreatedDate { get; set; }
        /// <summary>
        /// ModifiedDate is nullable, unlike CreatedDate.
        /// </summary>
        public DateTime? ModifiedDate { get; set; }
        public string CreatedName { get; set; }
        public string ModifiedName { get; set; }
    }
    public class PatientViewModel
    {
        public int PatientId { get; set; }
        public string FullName { get; set; }
        public string FirstName { get; set; }
        public string FourthName { get; set; }
        /// <summary>
        /// SearchName is a separate string from FullName and the name parts, and this type does not
        /// derive it from them.
        /// </summary>
        public string SearchName { get; set; }
        public string Mobile { get; set; }
        public string Mobile2 { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// GenderId, Birthdate and CompanyId are nullable, so a patient can be held with them
        /// unset.
        /// </summary>
        public int? GenderId { get; set; }
        public string Address { get; set; }
        public string Note { get; set; }
        public DateTime? Birthdate { get; set; }
        public int? CompanyId { get; set; }
    }
    public class PatientVisaTypeViewModel
    {
        public int PatientVisaTypeId { get; set; }
        public string Name { get; set; }
    }
    public class ReceptionNoteViewModel
    {
        public int ReceptionNoteId { get; set; }
        public int PatientId { get; set; }
        public string Note { get; set; }
        public DateTime CreatedDate { get; set; }
        /// <summary>
        /// Follows the same audit pattern as PatientNoteViewModel: a required creation date and a
        /// nullable modification date.
        /// </summary>
        public DateTime? ModifiedDate { get; set; }
        public string CreatedName { get; set; }
        public string ModifiedName { get; set; }
    }
    public class SetPatientLoginCreditional
    {
        /// <summary>
        /// Carries the patient key with a user name and a password. The change request carries only
        /// the key and a password.
        /// </summary>
        public int PatientId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
