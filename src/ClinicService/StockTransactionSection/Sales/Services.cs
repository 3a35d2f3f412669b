namespace ClinicService.StockTransactionSection.Sales
{
    public interface IReturnedSalesBillService { }
    public interface ISalesBillConsumableService { }
    public interface ISalesBillService { }
    public class ReturnedSalesBillService : IReturnedSalesBillService { }
    public class SalesBillConsumableService : ISalesBillConsumableService { }
    public class SalesBillService : ISalesBillService { }
}
