namespace ClinicModel.SupplierSection
{
    public class SupplierBankCheckViewModel { }
    public class SupplierCompanyViewModel { }
    public class SupplierMoneyTransactionViewModel { }
    public class SupplierViewModel { }
}
