namespace ClinicModel.ClinicSection
{
    public class ClinicBankViewModel
    {
        public int ClinicBankId { get; set; }
        public string Name { get; set; }
    }
    public class ClinicBranchBalanceOperationViewModel { }
    public class ClinicBranchViewModel { }
    public class ClinicMoneyTransactionSearchModel { }
    public class ClinicMoneyTransactionViewModel { }
    public class ClinicMoneyTransferViewModel { }
    public class ClinicRoomViewModel { }
    public class ClinicViewModel { }
    public class ProfitLossReportSearchModel { }
}
