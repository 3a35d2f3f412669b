/*
 * Declares four empty supplier service interfaces, each with an empty implementing class; none of
 * them has any members yet.
 */
namespace ClinicService.SupplierSection
{
    public interface ISupplierBankCheckService { }
    public interface ISupplierCompanyService { }
    public interface ISupplierMoneyTransactionService { }
    public interface ISupplierService { }
    public class SupplierBankCheckService : ISupplierBankCheckService { }
    public class SupplierCompanyService : ISupplierCompanyService { }
    public class SupplierMoneyTransactionService : ISupplierMoneyTransactionService { }
    public class SupplierService : ISupplierService { }
}
