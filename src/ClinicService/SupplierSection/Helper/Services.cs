/*
 * Pairs each of the two empty supplier helper interfaces with an empty class that implements it.
 */
namespace ClinicService.SupplierSection.Helper
{
    public interface ISupplierHelper { }
    public interface ISuppliersStatisticsHelper { }
    public class SupplierHelper : ISupplierHelper { }
    public class SuppliersStatisticsHelper : ISuppliersStatisticsHelper { }
}
