/*
 * Declares four supplier classes; each has an empty body and no members.
 */
namespace HealthyPlusModel.SupplierSection
{
    public class Supplier { }
    public class SupplierBankCheck { }
    public class SupplierCompany { }
    public class SupplierMoneyTransaction { }
}
