using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;

namespace ClinicModel.ClinicSection
{
    public class ClinicBankViewModel
    {
        public int ClinicBankId { get; set; }
        public string Name { get; set; }
    }
    public class ClinicBranchBalanceOperationViewModel : BaseSearchModel
    {
        public int ClinicBranchOperationBalanceId { get; set; }
        public int ClinicBranchId { get; set; }
        public int OtherBranchId { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; }
        public int? ClinicMoneyTransactionId { get; set; }
    }
    public class ClinicBranchViewModel { }
    public class ClinicMoneyTransactionSearchModel : BaseSearchModel
    {
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public int? ClinicBranchId { get; set; }
        public int? ClinicLockerId { get; set; }
        public MoneyTransactionTypeEnum? TransactionType { get; set; }
        public PaymentMethodEnum? PaymentMethod { get; set; }
    }
    public class ClinicMoneyTransactionViewModel
    {
        public int ClinicMoneyTransactionId { get; set; }
        public int ClinicBranchId { get; set; }
        public int ClinicLockerId { get; set; }
        public MoneyTransactionTypeEnum TransactionType { get; set; }
        public int? SourceId { get; set; }
        public decimal Amount { get; set; }
        public PaymentMethodEnum PaymentMethod { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
    }
    public class ClinicMoneyTransferViewModel
    {
        public int ClinicMoneyTransferId { get; set; }
        public int FromClinicLockerId { get; set; }
        public int ToClinicLockerId { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
        public bool Settlement { get; set; }
    }
    public class MoneySummeryViewModel
    {
        public object Key { get; set; }
        public decimal In { get; set; }
        public decimal Out { get; set; }
        public decimal Net { get; set; }
    }
    public class ProfitLossViewModel
    {
        public string Period { get; set; }
        public decimal Revenue { get; set; }
        public decimal Cost { get; set; }
        public decimal Expenses { get; set; }
        public decimal Profit { get; set; }
    }
    public class ClinicRoomViewModel { }
    public class ClinicViewModel { }
    public class ProfitLossReportSearchModel : ClinicMoneyTransactionSearchModel
    {
        public string Period { get; set; }
        public string Figure { get; set; }
    }
}
