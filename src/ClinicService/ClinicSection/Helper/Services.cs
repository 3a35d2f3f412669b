namespace ClinicService.ClinicSection.Helper
{
    public interface IBranchOperationBalanceHelper { }
    public interface IMoneyTransactionHelper { }
    public class BranchOperationBalanceHelper : IBranchOperationBalanceHelper { }
    public class MoneyTransactionHelper : IMoneyTransactionHelper { }
}
