/*
 * Builds a sales bill's item list in id order, reading drug and unit names through navigations and
 * computing each returnable quantity in the same database query.
 */
using ClinicModel.StockTransactionSection.Sales;
using HealthyPlusModel;
using HealthyPlusModel.StockTransactionSection.Sales;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.StockTransactionSection.Helper
{
    public interface ISalesBillHelper
    {
        Task<List<SalesBillItemViewModel>> Items(int salesBillId, int returnedSalesBillId = 0);
    }

    /// <summary>The items of a sales bill with what is still returnable, leaving out one return being edited.</summary>
    public class SalesBillHelper(ClinicDbContext db) : ISalesBillHelper
    {
        public Task<List<SalesBillItemViewModel>> Items(int salesBillId, int returnedSalesBillId = 0)
        {
            // Passing the id of a return being edited lets its own quantities count as returnable
            // again. Example: 10 sold, with returns of 3 and 2, leaves 5, or 8 while editing the
            // return of 2.
            return db.Set<SalesBillItem>().Where(i => i.SalesBillId == salesBillId).OrderBy(i => i.SalesBillItemId).Select(i => new SalesBillItemViewModel
            {
                SalesBillItemId = i.SalesBillItemId,
                DrugUnitId = i.DrugUnitId,
                DrugName = i.DrugUnit.Drug.Name,
                UnitName = i.DrugUnit.Unit.Name,
                Quantity = i.Quantity,
                Price = i.Price,
                ReturnableQuantity = i.Quantity - db.Set<ReturnedSalesBillItem>()
                    .Where(r => r.SalesBillItemId == i.SalesBillItemId && r.ReturnedSalesBillId != returnedSalesBillId).Sum(r => r.Quantity)
            }).ToListAsync();
        }
    }
}
