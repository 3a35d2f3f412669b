/*
 * Groups the patient lookup lists and company accounting: company money transactions, a search
 * over them, and per-company summaries collected with a count in CompaniesStatisticsViewModel.
 * CompanySummarySearchModel inherits every filter of the transactions search without adding any.
 */
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;

namespace ClinicModel.PatientSection.Lookup
{
    public class CompanyMoneyTransactionViewModel
    {
        public int CompanyMoneyTransactionId { get; set; }
        public int ClinicBranchId { get; set; }
        /// <summary>
        /// The locker key is optional, while branch and company are required.
        /// </summary>
        public int? ClinicLockerId { get; set; }
        public int CompanyId { get; set; }
        public PaymentMethodEnum PaymentMethod { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
    }
    public class CompanyMoneyTransactionsSearchModel : BaseSearchModel
    {
        public int? CompanyId { get; set; }
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
    }
    public class CompanySummarySearchModel : CompanyMoneyTransactionsSearchModel
    {
    }
    public class CompaniesStatisticsViewModel
    {
        public List<CompanySummaryViewModel> Data { get; set; }
        /// <summary>
        /// Count is held separately from Data, so it need not equal the number of items in the
        /// list.
        /// </summary>
        public int Count { get; set; }
    }
    public class CompanySummaryViewModel
    {
        public int CompanyId { get; set; }
        public string Name { get; set; }
        public int PatientsCount { get; set; }
        public decimal Owed { get; set; }
        public decimal Paid { get; set; }
        /// <summary>
        /// Remaining is a settable field here rather than being computed from Owed and Paid, as it
        /// is on the operation record types, so whoever fills this row sets it.
        /// </summary>
        public decimal Remaining { get; set; }
    }
    public class CompanyViewModel
    {
        public int CompanyId { get; set; }
        public string Name { get; set; }
    }
    public class OccupationViewModel
    {
        public int OccupationId { get; set; }
        public string Name { get; set; }
    }
    public class PatientClassificationViewModel
    {
        public int PatientClassificationId { get; set; }
        public string Name { get; set; }
    }
    public class SurnameViewModel
    {
        public int SurnameId { get; set; }
        public string Name { get; set; }
    }
}
