/*
 * Tests sales bills and their returns against a fresh stock, drug unit and patient per test. Setup
 * signs in and seeds those rows through the database. It then brings 10 units into the stock and
 * sells 4 with Bill. Every test therefore starts from the same figures: 6 units left, a bill total
 * of 20 and 14 received. Now reads the stock's summed balance and the summed cash rows of one
 * transaction type and source, and each test checks a step's effect on stock and money that way.
 */
using System.Net.Http.Json;
using System.Text.Json;
using HealthyPlusCore.Enums;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.DrugSection;
using HealthyPlusModel.PatientSection;
using HealthyPlusModel.StockTransactionSection;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class SalesBillTests(ApiFactory factory)
{
    /// <summary>
    /// Null until Setup signs in, so Setup must run before any helper sends a request.
    /// </summary>
    private HttpClient client;
    private int stockId, unitId;
    /// <summary>
    /// Saved in Setup, and SaveChanges fills PatientId before Bill reads it.
    /// </summary>
    private Patient patient = new() { ClinicId = 1, FullName = "Buyer" };

    /// <summary>
    /// put picks PUT over POST, and the response task is blocked on with Result before its body is
    /// parsed.
    /// </summary>
    private async Task<JsonElement> Send(string url, object body, bool put = false) => await (put ? client.PutAsJsonAsync(url, body) : client.PostAsJsonAsync(url, body)).Result.Json();

    /// <summary>
    /// Returns the quantity left in the stock, then the net cash of the given type whose SourceId
    /// is id.
    /// </summary>
    private decimal[] Now(MoneyTransactionTypeEnum type, int id) => factory.Db(db => new[] { db.Set<StockBalance>().Where(b => b.ClinicStockId == stockId).Sum(b => b.Quantity),
        db.Set<ClinicMoneyTransaction>().Where(t => t.TransactionType == type && t.SourceId == id).Sum(t => t.Amount) });

    /// <summary>
    /// One line of quantity × 5 with receipts of 10 and 4 under two payment methods, so a 4-unit
    /// bill totals 20 with 14 paid.
    /// </summary>
    private object Bill(decimal quantity, int id = 0) => new
    {
        salesBillId = id, clinicStockId = stockId, patient.PatientId, discount = 2m, companyShare = 3m,
        salesBillItem = new[] { new { drugUnitId = unitId, quantity, price = 5m } },
        salesBillReceipt = new[] { new { amount = 10m, paymentMethod = 0 }, new { amount = 4m, paymentMethod = 1 } }
    };

    private async Task<JsonElement> Setup()
    {
        client = await factory.SignIn();
        (stockId, unitId) = factory.Db(db =>
        {
            var (stock, unit) = (new ClinicStock { ClinicId = 1, ClinicBranchId = 1 }, new DrugUnit { Drug = new() { ClinicId = 1, Name = "Sold" }, Unit = new() { ClinicId = 1 } });
            db.AddRange(stock, unit, patient);
            db.SaveChanges();
            return (stock.ClinicStockId, unit.DrugUnitId);
        });
        await Send("/StockIncoming/insert", new { clinicStockId = stockId, stockIncomingItem = new[] { new { drugUnitId = unitId, quantity = 10m } } });
        return await Send("/SalesBill/insert", Bill(4));
    }

    [Fact]
    public async Task Bills_LeaveStockAndTakeReceipts()
    {
        var id = (await Setup()).GetProperty("salesBillId").GetInt32();
        // Only 6 units remain after the first sale, so selling 7 is refused.
        Assert.Equal(400, (int)(await client.PostAsJsonAsync("/SalesBill/insert", Bill(7))).StatusCode);
        // The edit may take 6 because the bill's own 4 count as available again; 6 × 5 = 30.
        Assert.Equal(30, (await Send("/SalesBill/edit", Bill(6, id), true)).GetProperty("total").GetDecimal());
        // Stock is 10 − 6 = 4, and receipts stay at 10 + 4 = 14.
        Assert.Equal([4m, 14m], Now(MoneyTransactionTypeEnum.SalesBillReceipt, id));
        var found = (await Send("/SalesBill/Search", new { clinicStockId = stockId })).GetProperty("data")[0];
        // 28 is the 30 total less the 2 discount.
        Assert.Equal("Buyer28", found.GetProperty("patient").GetString() + found.GetProperty("finalTotal"));
        Assert.Contains("Sold", await client.GetStringAsync($"/SalesBill/ReceiptReport/{id}"));
        (await client.DeleteAsync($"/SalesBill/delete/{id}")).EnsureSuccessStatusCode();
        // Deleting the bill restores all 10 units and nets its receipts to zero.
        Assert.Equal([10m, 0m], Now(MoneyTransactionTypeEnum.SalesBillReceipt, id));
    }

    [Fact]
    public async Task ReturnsAndReport_TakeBackWhatWasSoldAndRefund()
    {
        var bill = await Setup();
        var id = bill.GetProperty("salesBillId").GetInt32();
        // Looks the bill up by its code to get the sales line id that the returns refer to.
        var check = await client.GetAsync($"/ReturnedSalesBill/CheckReturnedSalesBill/{bill.GetProperty("code")}/1").Result.Json();
        object Return(decimal quantity, int returnId = 0) => new { returnedSalesBillId = returnId, salesBillId = id,
            returnedSalesBillItem = new[] { new { salesBillItemId = check.GetProperty("salesBillItem")[0].GetProperty("salesBillItemId").GetInt32(), quantity } } };
        var returnId = (await Send("/ReturnedSalesBill/insert", Return(2))).GetProperty("returnedSalesBillId").GetInt32();
        // Only 4 were sold, so returning 5 is refused.
        Assert.Equal(400, (int)(await client.PutAsJsonAsync("/ReturnedSalesBill/edit", Return(5, returnId))).StatusCode);
        await Send("/ReturnedSalesBill/edit", Return(1, returnId), true);
        // Stock is 10 − 4 + 1 = 7, and the refund for one unit at 5 shows as −5.
        Assert.Equal([7m, -5m], Now(MoneyTransactionTypeEnum.ReturnedSalesBill, returnId));
        // A bill that has a return cannot be deleted.
        Assert.Equal(400, (int)(await client.DeleteAsync($"/SalesBill/delete/{id}")).StatusCode);
        Assert.Equal(1, (await Send("/ReturnedSalesBill/Search", new { clinicStockId = stockId })).GetProperty("total").GetInt32());

        var filter = new { clinicStockId = stockId };
        var row = (await Send("/SalesBillRecordReport/SearchRecordReport", filter)).GetProperty("data")[0];
        // total 20 = 4 × 5, paid 14 = 10 + 4, returned 5 = 1 × 5; the row and the totals endpoint
        // both report 1 remaining.
        Assert.Equal([20m, 14m, 5m, 1m, 1m], new[] { "total", "paid", "returned", "remaining" }.Select(p => row.GetProperty(p).GetDecimal())
            .Append((await Send("/SalesBillRecordReport/SearchRecordReportTotal", filter)).GetProperty("remaining").GetDecimal()));
        // 3 returnable = 4 sold − 1 returned.
        Assert.Equal(3, (await client.GetAsync($"/SalesBillRecordReport/GetReportItemLines/ReportItemLines/{id}").Result.Json())[0].GetProperty("returnableQuantity").GetDecimal());
        Assert.Contains("Buyer", await (await client.PostAsJsonAsync("/SalesBillRecordReport/SalesBillReport", filter)).Content.ReadAsStringAsync());
        (await client.DeleteAsync($"/ReturnedSalesBill/delete/{returnId}")).EnsureSuccessStatusCode();
        // Deleting the return takes the unit back out, leaving 6, and cancels the refund.
        Assert.Equal([6m, 0m], Now(MoneyTransactionTypeEnum.ReturnedSalesBill, returnId));
    }
}
