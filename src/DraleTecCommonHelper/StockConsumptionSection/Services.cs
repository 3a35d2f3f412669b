/*
 * Empty contract and class for a stock consumption helper, with no members yet.
 */
namespace DraleTecCommonHelper.StockConsumptionSection
{
    public interface IStockConsumptionCommonHelper { }
    public class StockConsumptionCommonHelper : IStockConsumptionCommonHelper { }
}
