/*
 * Holds the clinic's money shapes. Transaction, transfer, summary and profit-loss rows are
 * immutable positional records, and ProfitLossReportSearchModel reuses every filter of
 * ClinicMoneyTransactionSearchModel and adds Figure.
 */
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;

namespace ClinicModel.ClinicSection
{
    public class ClinicBankViewModel
    {
        public int ClinicBankId { get; set; }
        public string Name { get; set; }
    }
    /// <summary>
    /// Derives from BaseSearchModel, so besides the two branch keys, the amount and the date it
    /// also carries that base type's members.
    /// </summary>
    public class ClinicBranchBalanceOperationViewModel : BaseSearchModel
    {
        public int ClinicBranchId { get; set; }
        public int OtherBranchId { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; }
    }
    public class ClinicBranchViewModel { }
    public class ClinicMoneyTransactionSearchModel : BaseSearchModel
    {
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public int? ClinicBranchId { get; set; }
        public MoneyTransactionTypeEnum? TransactionType { get; set; }
    }
    public record ClinicMoneyTransactionViewModel(int ClinicMoneyTransactionId, int ClinicBranchId, int ClinicLockerId, MoneyTransactionTypeEnum TransactionType,
        int? SourceId, decimal Amount, PaymentMethodEnum PaymentMethod, DateTime Date, string Note);
    public record ClinicMoneyTransferViewModel(int ClinicMoneyTransferId, int FromClinicLockerId, int ToClinicLockerId, decimal Amount, DateTime Date, bool Settlement);
    /// <summary>
    /// Key is typed object, so one record shape can serve any grouping key. Net is passed in by the
    /// caller rather than derived from In and Out.
    /// </summary>
    public record MoneySummeryViewModel(object Key, decimal In, decimal Out, decimal Net);
    public record ProfitLossViewModel(string Period, decimal Revenue, decimal Cost, decimal Expenses, decimal Profit);
    public class ClinicRoomViewModel { }
    public class ClinicViewModel { }
    public class ProfitLossReportSearchModel : ClinicMoneyTransactionSearchModel
    {
        public string Figure { get; set; }
    }
}
