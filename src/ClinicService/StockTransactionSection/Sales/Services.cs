namespace ClinicService.StockTransactionSection.Sales
{
    public interface ISalesBillConsumableService { }
    public class SalesBillConsumableService : ISalesBillConsumableService { }
}
