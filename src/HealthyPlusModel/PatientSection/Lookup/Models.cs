/*
 * Per-clinic lookup lists used for patients (company, occupation, classification, surname), plus
 * money transactions recorded against a company. CompanyMoneyTransaction restricts deletes, so a
 * company with transactions can't be removed. Each transaction is scoped by clinic, branch and an
 * optional locker, and it carries the payment method, the amount, and audit fields for who created
 * or last modified it.
 */
using HealthyPlusCore.Enums;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusModel.PatientSection.Lookup
{
    public class Company
    {
        public int CompanyId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class CompanyMoneyTransaction
    {
        public int CompanyMoneyTransactionId { get; set; }
        public int ClinicId { get; set; }
        public int ClinicBranchId { get; set; }
        /// <summary>
        /// Nullable, so a transaction can be recorded without a locker.
        /// </summary>
        public int? ClinicLockerId { get; set; }
        public int CompanyId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public Company Company { get; set; }
        public PaymentMethodEnum PaymentMethod { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        /// <summary>
        /// ModifiedId and ModifiedDate are nullable, so a row that was never edited can leave them
        /// empty.
        /// </summary>
        public DateTime? ModifiedDate { get; set; }
    }
    public class Occupation
    {
        public int OccupationId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class PatientClassification
    {
        public int PatientClassificationId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class Surname
    {
        public int SurnameId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
}
