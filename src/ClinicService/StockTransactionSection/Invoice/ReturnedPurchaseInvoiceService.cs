/*
 * Validates returns of purchase invoices before the stock-document base stores them. Returnable
 * loads an invoice with each item's returnable quantity. It serves both the lookup by code that
 * comes before a return and Prepare's checks on save. On save, the drug unit, price and stock are
 * copied from the invoice rather than taken from the client.
 */
using AutoMapper;
using ClinicModel.StockTransactionSection;
using ClinicModel.StockTransactionSection.Invoice;
using ClinicService.StockTransactionSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.StockTransactionSection.Invoice;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.StockTransactionSection.Invoice
{
    public interface IReturnedPurchaseInvoiceService : IBaseBusinessService<ReturnedPurchaseInvoice, ReturnedPurchaseInvoiceViewModel>
    {
        Task<SearchResponseViewModel> Search(ReturnedPurchaseInvoiceSearchModel model, int clinicId, string clinicUserId);
        Task<PurchaseInvoiceViewModel> CheckReturnedPurchaseInvoice(int purchaseInvoiceCode, int clinicBranchId, int clinicId, string clinicUserId);
    }

    /// <summary>
    /// Goods of a purchase invoice sent back: each item names an invoice item and may return at most what
    /// the invoice bought less what other returns took; the goods leave the invoice's stock.
    /// </summary>
    public class ReturnedPurchaseInvoiceService(ClinicDbContext db, IMapper mapper, IStockTransactionHelper stock)
        : StockDocumentService<ReturnedPurchaseInvoice, ReturnedPurchaseInvoiceViewModel, ReturnedPurchaseInvoiceSearchModel>(db, mapper, stock, StockTransactionTypeEnum.ReturnedPurchaseInvoice), IReturnedPurchaseInvoiceService
    {
        protected override IEnumerable<(int, StockItemViewModel, bool)> Moves(ReturnedPurchaseInvoiceViewModel model)
        {
            return model.ReturnedPurchaseInvoiceItem.Select(i => (model.ClinicStockId, (StockItemViewModel)i, false));
        }

        public Task<PurchaseInvoiceViewModel> CheckReturnedPurchaseInvoice(int purchaseInvoiceCode, int clinicBranchId, int clinicId, string clinicUserId)
        {
            // Invoice codes are numbered per branch, so the lookup needs the branch. Passing 0
            // means no return of the invoice is being edited.
            return Returnable(db.Set<PurchaseInvoice>().Where(p => p.Code == purchaseInvoiceCode && p.ClinicBranchId == clinicBranchId), clinicId, 0);
        }

        protected override async Task<bool> Prepare(ReturnedPurchaseInvoiceViewModel model, int clinicId)
        {
            // The return's own id is passed so that, when editing, its earlier quantities count as
            // returnable again.
            var invoice = await Returnable(db.Set<PurchaseInvoice>().Where(p => p.PurchaseInvoiceId == model.PurchaseInvoiceId), clinicId, model.ReturnedPurchaseInvoiceId);
            if (invoice == null)
                return false;
            // Lines are grouped by invoice item so that several lines of one item are limited
            // together. Example: 10 bought and 4 returned elsewhere leave 6, so lines of 3 and 4
            // total 7 and the return is refused.
            foreach (var group in model.ReturnedPurchaseInvoiceItem.GroupBy(i => i.PurchaseInvoiceItemId))
            {
                var bought = invoice.PurchaseInvoiceItem.FirstOrDefault(i => i.PurchaseInvoiceItemId == group.Key);
                // A line naming an item that is not on the invoice also refuses the whole return.
                if (bought == null || group.Sum(i => i.Quantity) > bought.ReturnableQuantity)
                    return false;
                foreach (var item in group)
                {
                    // The drug unit and price come from the invoice item, whatever the client
                    // sent.
                    item.DrugUnitId = bought.DrugUnitId;
                    item.Price = bought.Price;
                }
            }
            // The goods always leave the stock that the invoice bought into.
            model.ClinicStockId = invoice.ClinicStockId;
            model.Total = model.ReturnedPurchaseInvoiceItem.Sum(i => i.Quantity * i.Price);
            return true;
        }

        private async Task<PurchaseInvoiceViewModel> Returnable(IQueryable<PurchaseInvoice> invoices, int clinicId, int returnedPurchaseInvoiceId)
        {
            // The clinic filter is applied here, so both callers' queries are limited to the
            // clinic.
            var invoice = mapper.Map<PurchaseInvoiceViewModel>(await invoices.Include(p => p.PurchaseInvoiceItem).FirstOrDefaultAsync(p => p.ClinicId == clinicId));
            if (invoice == null)
                return null;
            var ids = invoice.PurchaseInvoiceItem.Select(i => i.PurchaseInvoiceItemId).ToList();
            var returned = await db.Set<ReturnedPurchaseInvoiceItem>()
                .Where(r => ids.Contains(r.PurchaseInvoiceItemId) && r.ReturnedPurchaseInvoiceId != returnedPurchaseInvoiceId)
                .GroupBy(r => r.PurchaseInvoiceItemId).ToDictionaryAsync(g => g.Key, g => g.Sum(r => r.Quantity));
            // Items with no other returns keep their full quantity through GetValueOrDefault.
            invoice.PurchaseInvoiceItem.ForEach(i => i.ReturnableQuantity = i.Quantity - returned.GetValueOrDefault(i.PurchaseInvoiceItemId));
            return invoice;
        }
    }
}
