/*
 * Hooks sales-bill consumables into ConsumableService with the SalesBillConsumable
 * stock-transaction type.
 */
using AutoMapper;
using ClinicModel.StockTransactionSection.Sales;
using ClinicService.StockTransactionSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.StockTransactionSection.Sales;

namespace ClinicService.StockTransactionSection.Sales
{
    public interface ISalesBillConsumableService : IBaseBusinessService<SalesBillConsumable, SalesBillConsumableViewModel>
    {
        Task<bool> UpdatePrices(int salesBillId);
    }

    /// <summary>
    /// Declares no members of its own, so UpdatePrices and the CRUD members of the interface have
    /// to come from ConsumableService.
    /// </summary>
    public class SalesBillConsumableService(ClinicDbContext db, IMapper mapper, IStockTransactionHelper stock)
        : ConsumableService<SalesBillConsumable, SalesBillConsumableViewModel, SalesBill>(db, mapper, stock, StockTransactionTypeEnum.SalesBillConsumable), ISalesBillConsumableService
    {
    }
}
