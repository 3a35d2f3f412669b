namespace ClinicService.ClinicSection.Helper
{
    public interface IBranchOperationBalanceHelper { }
    public class BranchOperationBalanceHelper : IBranchOperationBalanceHelper { }
}
