/*
 * Validates and numbers purchase invoices before the stock-document base stores them, and moves
 * every invoice item into the invoice's stock.
 */
using AutoMapper;
using ClinicModel.StockTransactionSection;
using ClinicModel.StockTransactionSection.Invoice;
using ClinicService.StockTransactionSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.StockTransactionSection.Invoice;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.StockTransactionSection.Invoice
{
    public interface IPurchaseInvoiceService : IBaseBusinessService<PurchaseInvoice, PurchaseInvoiceViewModel>
    {
        Task<SearchResponseViewModel> Search(PurchaseInvoiceSearchModel model, int clinicId, string clinicUserId);
    }

    /// <summary>
    /// Goods bought into a stock. The code numbers the invoices of a branch; an invoice that has returns
    /// can no longer be edited or deleted.
    /// </summary>
    public class PurchaseInvoiceService(ClinicDbContext db, IMapper mapper, IStockTransactionHelper stock)
        : StockDocumentService<PurchaseInvoice, PurchaseInvoiceViewModel, PurchaseInvoiceSearchModel>(db, mapper, stock, StockTransactionTypeEnum.PurchaseInvoice), IPurchaseInvoiceService
    {
        protected override IEnumerable<(int, StockItemViewModel, bool)> Moves(PurchaseInvoiceViewModel model)
        {
            return model.PurchaseInvoiceItem.Select(i => (model.ClinicStockId, (StockItemViewModel)i, true));
        }

        protected override async Task<bool> Prepare(PurchaseInvoiceViewModel model, int clinicId)
        {
            // The invoice's branch comes from its stock, which must belong to the clinic.
            var branchId = await db.Set<ClinicStock>().Where(s => s.ClinicStockId == model.ClinicStockId && s.ClinicId == clinicId).Select(s => (int?)s.ClinicBranchId).FirstOrDefaultAsync();
            if (branchId == null || await Returned(model.PurchaseInvoiceId))
                return false;
            var old = await Find(model.PurchaseInvoiceId, clinicId);
            // An invoice keeps its code while it stays in the same branch. Otherwise it gets the
            // branch's highest code plus one: with codes up to 7 the next is 8, and a branch's
            // first invoice gets 1.
            model.Code = old?.ClinicBranchId == branchId ? old.Code
                : (await Query(clinicId).Where(p => p.ClinicBranchId == branchId).MaxAsync(p => (int?)p.Code) ?? 0) + 1;
            model.ClinicBranchId = branchId.Value;
            // Item ids are cleared, so no item carries the key of an earlier row.
            model.PurchaseInvoiceItem.ForEach(i => i.PurchaseInvoiceItemId = 0);
            // Example: 4 at 2.50 plus 1 at 10 gives a Total of 20.
            model.Total = model.PurchaseInvoiceItem.Sum(i => i.Quantity * i.Price);
            return true;
        }

        public override async Task<bool> Delete(int id, int clinicId, string clinicUserId)
        {
            // The returns check runs first, so an invoice with returns never reaches the base
            // delete.
            return !await Returned(id) && await base.Delete(id, clinicId, clinicUserId);
        }

        private Task<bool> Returned(int id)
        {
            return db.Set<ReturnedPurchaseInvoice>().AnyAsync(r => r.PurchaseInvoiceId == id);
        }
    }
}
