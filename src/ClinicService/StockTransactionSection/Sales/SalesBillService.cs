/*
 * Saves, deletes, lists and reports drug sales. Prepare checks that the stock belongs to the
 * clinic and that the bill has no returns, sets the branch and code, and totals the items. Moves
 * sends each item out of the stock, and Payments turns each receipt into a cash movement. The
 * record reports share one projection, Records, so paging, totals and the spreadsheet all use the
 * same filters and order.
 */
using System.Net;
using System.Text;
using AutoMapper;
using ClinicModel.StockTransactionSection;
using ClinicModel.StockTransactionSection.Sales;
using ClinicService.ClinicSection.Helper;
using ClinicService.StockTransactionSection.Helper;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.StockTransactionSection.Sales;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.StockTransactionSection.Sales
{
    public interface ISalesBillService : IBaseBusinessService<SalesBill, SalesBillViewModel>
    {
        Task<SearchResponseViewModel> Search(SalesBillSearchModel model, int clinicId, string clinicUserId);
        Task<T> Insert<T>(SalesBillViewModel model, int clinicId, string clinicUserId);
        Task<T> Edit<T>(SalesBillViewModel model, int clinicId, string clinicUserId);
        Task<T> GetById<T>(int id, int clinicId, string clinicUserId);
        Task<string> ExportReceiptReport(int id, int clinicId, string clinicUserId);
        Task<SearchResponseViewModel> SearchRecordReport(SalesBillSearchModel model, int clinicId, string clinicUserId);
        Task<SalesBillRecordViewModel> SearchRecordReportTotal(SalesBillSearchModel model, int clinicId, string clinicUserId);
        Task<List<SalesBillItemViewModel>> GetReportItemLines(int id, int clinicId, string clinicUserId);
        Task<string> ExportSalesBillReport(SalesBillSearchModel model, int clinicId, string clinicUserId, string lang);
    }

    /// <summary>
    /// Drugs sold from a stock: the code numbers the bills of a branch, the items leave the stock and
    /// each receipt is a cash movement. A bill that has returns can no longer be edited or deleted.
    /// </summary>
    public class SalesBillService(ClinicDbContext db, IMapper mapper, IStockTransactionHelper stock, IMoneyTransactionHelper money, ISalesBillHelper helper, IFileHelper fileHelper)
        : SalesDocumentService<SalesBill, SalesBillViewModel, SalesBillSearchModel>(db, mapper, stock, money, StockTransactionTypeEnum.SalesBill, MoneyTransactionTypeEnum.SalesBillReceipt), ISalesBillService
    {
        protected override IQueryable<SalesBill> Query(int clinicId)
        {
            // Every bill this service reads through Query comes with its receipts and patient,
            // which the receipt export and Payments need.
            return base.Query(clinicId).Include(b => b.SalesBillReceipt).Include(b => b.Patient);
        }

        protected override IEnumerable<(int, StockItemViewModel, bool)> Moves(SalesBillViewModel model)
        {
            // The false flag makes every sold line an outward move from the bill's stock.
            return model.SalesBillItem.Select(i => (model.ClinicStockId, (StockItemViewModel)i, false));
        }

        protected override async Task<bool> Prepare(SalesBillViewModel model, int clinicId)
        {
            // The cast to int? makes a missing stock, or one of another clinic, yield null instead
            // of 0.
            var branchId = await db.Set<ClinicStock>().Where(s => s.ClinicStockId == model.ClinicStockId && s.ClinicId == clinicId).Select(s => (int?)s.ClinicBranchId).FirstOrDefaultAsync();
            // A bill with any return is refused here, so its items and receipts can no longer
            // change.
            if (branchId == null || await Returned(model.SalesBillId))
                return false;
            var old = await Find(model.SalesBillId, clinicId);
            // The code is kept while the branch stays the same; otherwise the bill takes the next
            // code in the new branch. With codes 1 to 7 that is 8, and with no bills null becomes
            // 0 + 1 = 1.
            model.Code = old?.ClinicBranchId == branchId ? old.Code
                : (await Query(clinicId).Where(b => b.ClinicBranchId == branchId).MaxAsync(b => (int?)b.Code) ?? 0) + 1;
            model.ClinicBranchId = branchId.Value;
            // The item ids are zeroed so the lists that Fill maps are added as new rows rather
            // than matched to existing ones.
            model.SalesBillItem.ForEach(i => i.SalesBillItemId = 0);
            // This is the gross sum of quantity × price; discount and company share are not
            // subtracted here.
            model.Total = model.SalesBillItem.Sum(i => i.Quantity * i.Price);
            return true;
        }

        protected override void Fill(SalesBill bill, SalesBillViewModel model)
        {
            // Runs after the general mapping and replaces both child lists with freshly mapped
            // ones.
            bill.SalesBillItem = mapper.Map<List<SalesBillItem>>(model.SalesBillItem);
            bill.SalesBillReceipt = mapper.Map<List<SalesBillReceipt>>(model.SalesBillReceipt);
        }

        protected override Task<IEnumerable<(int, decimal, PaymentMethodEnum, DateTime)>> Payments(SalesBill bill)
        {
            // Each receipt becomes one cash movement in the bill's branch, dated with the bill's
            // date rather than any receipt date.
            return Task.FromResult(bill.SalesBillReceipt.Select(r => (bill.ClinicBranchId, r.Amount, r.PaymentMethod, bill.Date)));
        }

        public override async Task<bool> Delete(int id, int clinicId, string clinicUserId)
        {
            // The && stops the base delete, and with it all stock and cash reversal, for any bill
            // that has a return.
            return !await Returned(id) && await base.Delete(id, clinicId, clinicUserId);
        }

        private Task<bool> Returned(int id)
        {
            return db.Set<ReturnedSalesBill>().AnyAsync(r => r.SalesBillId == id);
        }

        public async Task<List<SalesBillItemViewModel>> GetReportItemLines(int id, int clinicId, string clinicUserId)
        {
            // The clinic check comes first because helper.Items takes only the bill id; null means
            // the bill is not in this clinic.
            return await Query(clinicId).AnyAsync(b => b.SalesBillId == id) ? await helper.Items(id) : null;
        }

        public async Task<string> ExportReceiptReport(int id, int clinicId, string clinicUserId)
        {
            var bill = await GetById(id, clinicId, clinicUserId);
            if (bill == null)
                return null;
            // Text fields go through HtmlEncode, while numbers and the date are written as they
            // are.
            var html = new StringBuilder($"<html><head><meta charset='utf-8' /></head><body><h2>Sales bill {bill.Code}</h2><p>{bill.Date:yyyy-MM-dd} {Encode(bill.Patient)}</p>");
            html.Append("<table border='1'><tr><th>Drug</th><th>Unit</th><th>Quantity</th><th>Price</th><th>Total</th></tr>");
            foreach (var i in await helper.Items(id))
                html.Append($"<tr><td>{Encode(i.DrugName)}</td><td>{Encode(i.UnitName)}</td><td>{i.Quantity}</td><td>{i.Price}</td><td>{i.Quantity * i.Price}</td></tr>");
            html.Append($"</table><p>Total: {bill.Total}</p><p>Discount: {bill.Discount}</p><p>Company share: {bill.CompanyShare}</p><p>Final total: {bill.FinalTotal}</p>");
            html.Append($"<p>Paid: {bill.SalesBillReceipt.Sum(r => r.Amount)}</p></body></html>");
            // Returns whatever WriteFile returns for SalesBill_<id>.html, so exporting the same
            // bill again reuses the same name.
            return await fileHelper.WriteFile($"SalesBill_{id}.html", html.ToString());
        }

        private static string Encode(string text) => WebUtility.HtmlEncode(text);

        private IQueryable<SalesBillRecordViewModel> Records(SalesBillSearchModel model, int clinicId)
        {
            // A null filter means no filter. Rows are newest first, with ties broken by id so
            // pages stay stable. Remaining does not subtract returns: total 100, discount 10,
            // share 20 and paid 50 leave 20.
            return db.Set<SalesBill>().Where(b => b.ClinicId == clinicId && (model.DateFrom == null || b.Date >= model.DateFrom) && (model.DateTo == null || b.Date <= model.DateTo)
                    && (model.ClinicStockId == null || b.ClinicStockId == model.ClinicStockId))
                .OrderByDescending(b => b.Date).ThenByDescending(b => b.SalesBillId)
                .Select(b => new SalesBillRecordViewModel
                {
                    SalesBillId = b.SalesBillId,
                    Code = b.Code,
                    Date = b.Date,
                    Patient = b.Patient.FullName,
                    Total = b.Total,
                    Discount = b.Discount,
                    CompanyShare = b.CompanyShare,
                    Paid = b.SalesBillReceipt.Sum(r => r.Amount),
                    Returned = b.ReturnedSalesBill.Sum(r => r.Total),
                    Remaining = b.Total - b.Discount - b.CompanyShare - b.SalesBillReceipt.Sum(r => r.Amount)
                });
        }

        public async Task<SearchResponseViewModel> SearchRecordReport(SalesBillSearchModel model, int clinicId, string clinicUserId)
        {
            var query = Records(model, clinicId);
            // The page is clamped to at least 1, so page 3 at 20 per page skips 40 rows. The count
            // runs on the same filtered query without paging.
            return new SearchResponseViewModel { Data = await query.Skip((Math.Max(model.Page, 1) - 1) * model.RecordPerPage).Take(model.RecordPerPage).ToListAsync(), Total = await query.CountAsync() };
        }

        public async Task<SalesBillRecordViewModel> SearchRecordReportTotal(SalesBillSearchModel model, int clinicId, string clinicUserId)
        {
            // Loads every matching row and sums in memory, so these totals cover all pages.
            var rows = await Records(model, clinicId).ToListAsync();
            return new SalesBillRecordViewModel
            {
                Total = rows.Sum(r => r.Total),
                Discount = rows.Sum(r => r.Discount),
                CompanyShare = rows.Sum(r => r.CompanyShare),
                Paid = rows.Sum(r => r.Paid),
                Returned = rows.Sum(r => r.Returned),
                Remaining = rows.Sum(r => r.Remaining)
            };
        }

        public async Task<string> ExportSalesBillReport(SalesBillSearchModel model, int clinicId, string clinicUserId, string lang)
        {
            // The header order matches the order of the row arrays below.
            string[] headers = lang == "ar" ? ["الكود", "التاريخ", "المريض", "الإجمالي", "الخصم", "حصة الشركة", "المدفوع", "المرتجع", "المتبقي"]
                : ["Code", "Date", "Patient", "Total", "Discount", "Company Share", "Paid", "Returned", "Remaining"];
            // The date is formatted as yyyy-MM-dd, and the other values go to WriteReport as they
            // are.
            var rows = (await Records(model, clinicId).ToListAsync())
                .Select(r => new object[] { r.Code, r.Date.ToString("yyyy-MM-dd"), r.Patient, r.Total, r.Discount, r.CompanyShare, r.Paid, r.Returned, r.Remaining });
            return await fileHelper.WriteReport("SalesBillReport.xls", headers, rows);
        }
    }
}
