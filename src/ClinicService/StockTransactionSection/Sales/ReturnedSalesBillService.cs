/*
 * Records goods brought back against one sales bill. Prepare reloads the bill with each item's
 * returnable quantity and rejects the return if it names an item the bill lacks or asks for more
 * than is returnable. It then copies the sold unit and price onto the returned lines, fixes the
 * stock to the bill's stock and totals the return. The inherited save moves the goods inward and
 * writes one negative cash movement. CheckReturnedSalesBill runs the same lookup, by code and
 * branch.
 */
using AutoMapper;
using ClinicModel.StockTransactionSection;
using ClinicModel.StockTransactionSection.Sales;
using ClinicService.ClinicSection.Helper;
using ClinicService.StockTransactionSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.StockTransactionSection.Sales;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.StockTransactionSection.Sales
{
    public interface IReturnedSalesBillService : IBaseBusinessService<ReturnedSalesBill, ReturnedSalesBillViewModel>
    {
        Task<SearchResponseViewModel> Search(ReturnedSalesBillSearchModel model, int clinicId, string clinicUserId);
        Task<T> Insert<T>(ReturnedSalesBillViewModel model, int clinicId, string clinicUserId);
        Task<T> Edit<T>(ReturnedSalesBillViewModel model, int clinicId, string clinicUserId);
        Task<T> GetById<T>(int id, int clinicId, string clinicUserId);
        Task<T> CheckReturnedSalesBill<T>(int salesBillCode, int clinicBranchId, int clinicId, string clinicUserId);
    }

    /// <summary>
    /// Goods of a sales bill brought back: each item names a bill item and may return at most what the
    /// bill sold less what other returns took; the goods go back into the bill's stock and their value is paid back.
    /// </summary>
    public class ReturnedSalesBillService(ClinicDbContext db, IMapper mapper, IStockTransactionHelper stock, IMoneyTransactionHelper money, ISalesBillHelper helper)
        : SalesDocumentService<ReturnedSalesBill, ReturnedSalesBillViewModel, ReturnedSalesBillSearchModel>(db, mapper, stock, money, StockTransactionTypeEnum.ReturnedSalesBill, MoneyTransactionTypeEnum.ReturnedSalesBill), IReturnedSalesBillService
    {
        protected override IEnumerable<(int, StockItemViewModel, bool)> Moves(ReturnedSalesBillViewModel model)
        {
            // The true flag makes every returned line an inward move, into the stock that Prepare
            // copied from the bill.
            return model.ReturnedSalesBillItem.Select(i => (model.ClinicStockId, (StockItemViewModel)i, true));
        }

        protected override async Task<IEnumerable<(int, decimal, PaymentMethodEnum, DateTime)>> Payments(ReturnedSalesBill returned)
        {
            // The branch is read from the sold bill, because the return carries none; FirstAsync
            // relies on Prepare having already found that bill.
            var branchId = await db.Set<SalesBill>().Where(b => b.SalesBillId == returned.SalesBillId).Select(b => b.ClinicBranchId).FirstAsync();
            // The total is negated so the return pays cash back: a return worth 150 writes an
            // amount of -150.
            return [(branchId, -returned.Total, returned.PaymentMethod, returned.Date)];
        }

        public async Task<T> CheckReturnedSalesBill<T>(int salesBillCode, int clinicBranchId, int clinicId, string clinicUserId)
        {
            // Passes 0 as the return id, whereas Prepare passes the id of the return being saved;
            // the result is null when no bill of that code in that branch belongs to the clinic.
            return (T)(object)await Returnable(db.Set<SalesBill>().Where(b => b.Code == salesBillCode && b.ClinicBranchId == clinicBranchId), clinicId, 0);
        }

        protected override async Task<bool> Prepare(ReturnedSalesBillViewModel model, int clinicId)
        {
            var bill = await Returnable(db.Set<SalesBill>().Where(b => b.SalesBillId == model.SalesBillId), clinicId, model.ReturnedSalesBillId);
            if (bill == null)
                return false;
            // Lines naming the same bill item are summed before the check: with 5 returnable, two
            // lines of 3 give 6 and the whole return is refused.
            foreach (var group in model.ReturnedSalesBillItem.GroupBy(i => i.SalesBillItemId))
            {
                var sold = bill.SalesBillItem.FirstOrDefault(i => i.SalesBillItemId == group.Key);
                if (sold == null || group.Sum(i => i.Quantity) > sold.ReturnableQuantity)
                    return false;
                foreach (var item in group)
                {
                    // The unit and price sent by the client are overwritten with the sold ones, so
                    // a return is always valued at the sale price.
                    item.DrugUnitId = sold.DrugUnitId;
                    item.Price = sold.Price;
                }
            }
            model.ClinicStockId = bill.ClinicStockId;
            // For example, 2 × 10 plus 1 × 5 gives a total of 25.
            model.Total = model.ReturnedSalesBillItem.Sum(i => i.Quantity * i.Price);
            return true;
        }

        private async Task<SalesBillViewModel> Returnable(IQueryable<SalesBill> bills, int clinicId, int returnedSalesBillId)
        {
            // The clinic filter sits inside FirstOrDefaultAsync, so a bill of another clinic maps
            // to null, exactly like a missing one.
            var bill = mapper.Map<SalesBillViewModel>(await bills.Include(b => b.Patient).Include(b => b.SalesBillReceipt).FirstOrDefaultAsync(b => b.ClinicId == clinicId));
            if (bill != null)
                bill.SalesBillItem = await helper.Items(bill.SalesBillId, returnedSalesBillId);
            return bill;
        }
    }
}
