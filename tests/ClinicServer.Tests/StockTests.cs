using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using HealthyPlusModel.ClinicSection;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class StockTests(ApiFactory factory)
{
    private HttpClient client;
    private int unitId;

    private int NewStock(bool otherBranch = false) => factory.Db(db =>
    {
        var stock = db.Add(new ClinicStock { ClinicId = 1, ClinicBranchId = 1, Name = "S" }).Entity;
        if (otherBranch)
            stock.ClinicBranchId = db.Add(new ClinicBranch { ClinicId = 1, Name = "far" }).Entity is var b && db.SaveChanges() > 0 ? b.ClinicBranchId : 0;
        db.SaveChanges();
        return stock.ClinicStockId;
    });

    private async Task<int> Setup()
    {
        client = await factory.SignIn();
        var id = (await Send("/Unit/insert", new { name = "pack" })).GetProperty("unitId").GetInt32();
        var drug = await Send("/Drug/insert", new { name = "Stocked", drugUnit = new[] { new { unitId = id, price = 2m } } });
        unitId = drug.GetProperty("drugUnit")[0].GetProperty("drugUnitId").GetInt32();
        return NewStock();
    }

    private async Task<JsonElement> Send(string url, object body, bool put = false) => await (put ? client.PutAsJsonAsync(url, body) : client.PostAsJsonAsync(url, body)).Result.Json();

    private async Task<HttpStatusCode> Status(string url, object body, bool put = false) => (await (put ? client.PutAsJsonAsync(url, body) : client.PostAsJsonAsync(url, body))).StatusCode;

    private Dictionary<string, object> Doc(string type, int stockId, decimal quantity, int id = 0) => new()
    {
        [type + "Id"] = id, ["clinicStockId"] = stockId, ["date"] = new DateTime(2032, 1, 1), [type + "Item"] = new[] { new { drugUnitId = unitId, quantity, price = 3m } }
    };

    private async Task<decimal> Balance(int stockId) =>
        (await Send("/StockTransactionReport/ActualStockDrug", new { clinicStockId = stockId })).EnumerateArray().Sum(r => r.GetProperty("quantity").GetDecimal());

    [Fact]
    public async Task IncomingAndOutgoing_RefuseGoingBelowZeroAndReverseOnEdit()
    {
        var stockId = await Setup();
        var inId = (await Send("/StockIncoming/insert", Doc("stockIncoming", stockId, 10))).GetProperty("stockIncomingId").GetInt32();
        Assert.Equal(HttpStatusCode.BadRequest, await Status("/StockOutcoming/insert", Doc("stockOutcoming", stockId, 11)));
        var outId = (await Send("/StockOutcoming/insert", Doc("stockOutcoming", stockId, 9))).GetProperty("stockOutcomingId").GetInt32();
        Assert.Equal(HttpStatusCode.BadRequest, await Status("/StockIncoming/edit", Doc("stockIncoming", stockId, 8, inId), true));
        Assert.Equal(HttpStatusCode.BadRequest, (await client.DeleteAsync($"/StockIncoming/delete/{inId}")).StatusCode);
        await Send("/StockIncoming/edit", Doc("stockIncoming", stockId, 12, inId), true);
        Assert.Equal(3, await Balance(stockId));
        Assert.Equal(outId, (await Send("/StockOutcoming/Search", new { clinicStockId = stockId })).GetProperty("data")[0].GetProperty("stockOutcomingId").GetInt32());
        Assert.Equal(9, (await Send("/StockOutcoming/TotalWithdrawals", new { clinicStockId = stockId }))[0].GetProperty("quantity").GetDecimal());
        (await client.DeleteAsync($"/StockOutcoming/delete/{outId}")).EnsureSuccessStatusCode();
        Assert.Equal(12, await Balance(stockId));
    }

    [Fact]
    public async Task Transfers_MoveAtOnceInABranchAndWaitForAnotherBranch()
    {
        var (fromId, nearId, farId) = (await Setup(), NewStock(), NewStock(true));
        await Send("/StockIncoming/insert", Doc("stockIncoming", fromId, 10));
        async Task<int> Insert(int to, decimal quantity) => (await Send("/StockTransfer/insert", new { fromClinicStockId = fromId, toClinicStockId = to,
            stockTransferItem = new[] { new { drugUnitId = unitId, quantity } } })).GetProperty("stockTransferId").GetInt32();

        var near = await Insert(nearId, 4);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"/StockTransfer/GetExternalTransferById/{near}")).StatusCode);
        var far = await Insert(farId, 3);
        Assert.Equal(0, (await client.GetAsync($"/StockTransfer/GetExternalTransferById/{far}").Result.Json()).GetProperty("status").GetInt32());
        Assert.Equal([3m, 4m, 0m], [await Balance(fromId), await Balance(nearId), await Balance(farId)]);
        await Send("/StockTransfer/ChangeStockTransferStatus", new { stockTransferId = far, status = 1 });
        Assert.Equal(HttpStatusCode.BadRequest, await Status("/StockTransfer/ChangeStockTransferStatus", new { stockTransferId = far, status = 2 }));
        await Send("/StockTransfer/ChangeStockTransferStatus", new { stockTransferId = await Insert(farId, 1), status = 2 });
        Assert.Equal([3m, 3m], [await Balance(fromId), await Balance(farId)]);
        Assert.Equal(2, (await Send("/StockTransfer/Search", new { clinicStockId = farId })).GetProperty("total").GetInt32());
    }

    [Fact]
    public async Task PurchaseInvoicesAndReturns_AddAndTakeStockUpToWhatIsReturnable()
    {
        var stockId = await Setup();
        var invoice = await Send("/PurchaseInvoice/insert", Doc("purchaseInvoice", stockId, 5));
        var (id, code) = (invoice.GetProperty("purchaseInvoiceId").GetInt32(), invoice.GetProperty("code").GetInt32());
        Assert.Equal(code + 1, (await Send("/PurchaseInvoice/insert", Doc("purchaseInvoice", stockId, 1))).GetProperty("code").GetInt32());
        object Return(decimal quantity) => new { purchaseInvoiceId = id, returnedPurchaseInvoiceItem = new[] { new { purchaseInvoiceItemId = invoice.GetProperty("purchaseInvoiceItem")[0].GetProperty("purchaseInvoiceItemId").GetInt32(), quantity } } };

        var returned = await Send("/ReturnedPurchaseInvoice/insert", Return(2));
        Assert.Equal([15m, 6m, 4m], [invoice.GetProperty("total").GetDecimal(), returned.GetProperty("total").GetDecimal(), await Balance(stockId)]);
        Assert.Equal(HttpStatusCode.BadRequest, await Status("/ReturnedPurchaseInvoice/insert", Return(4)));
        var check = await client.GetAsync($"/ReturnedPurchaseInvoice/CheckReturnedPurchaseInvoice/{code}/1").Result.Json();
        Assert.Equal(3, check.GetProperty("purchaseInvoiceItem")[0].GetProperty("returnableQuantity").GetDecimal());
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/ReturnedPurchaseInvoice/CheckReturnedPurchaseInvoice/999999/1")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.DeleteAsync($"/PurchaseInvoice/delete/{id}")).StatusCode);
        Assert.Equal(1, (await Send("/ReturnedPurchaseInvoice/Search", new { clinicStockId = stockId })).GetProperty("total").GetInt32());
        (await client.DeleteAsync($"/ReturnedPurchaseInvoice/delete/{returned.GetProperty("returnedPurchaseInvoiceId")}")).EnsureSuccessStatusCode();
        Assert.Equal(6, await Balance(stockId));
    }

    [Fact]
    public async Task Reports_ShowBalancesValueAndTheRunningLog()
    {
        var filter = new { clinicStockId = await Setup() };
        await Send("/StockIncoming/insert", Doc("stockIncoming", filter.clinicStockId, 10));
        await Send("/StockOutcoming/insert", Doc("stockOutcoming", filter.clinicStockId, 4));
        var stock = (await Send("/StockTransactionReport/StocksBalance", filter))[0];
        Assert.Equal([6m, 12m], [stock.GetProperty("quantity").GetDecimal(), stock.GetProperty("value").GetDecimal()]);
        var log = await Send("/StockTransactionReport/StockTransactionLog", filter);
        Assert.Equal([10m, 6m], log.EnumerateArray().Select(m => m.GetProperty("balance").GetDecimal()));
        foreach (var report in new[] { "ActualStockDrugReport", "StockTransactionLogReport" })
            Assert.Contains("Stocked", await (await client.PostAsJsonAsync($"/StockTransactionReport/{report}", filter)).Content.ReadAsStringAsync());
    }
}
