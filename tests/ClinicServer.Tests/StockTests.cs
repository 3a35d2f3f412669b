/*
 * Tests stock documents and the stock reports: incoming, outgoing, transfers, purchase invoices
 * and their returns. Setup creates a pack unit and a drug with one unit priced 2 through the API,
 * keeps that drug unit id in unitId, and returns a new stock in branch 1. Document and Insert then
 * build and post any document type by its camel-case name, with one line of that unit at price 3.
 * Balance sums the quantities the actual-stock report gives for a stock, and each test checks
 * every step's effect through it.
 */
namespace ClinicServer.Tests;

[Collection("api")]
public class StockTests(ApiFactory fixture) : ApiTest(fixture)
{
    /// <summary>
    /// Set by Setup and read by Document, so Setup must run before any document is built.
    /// </summary>
    int unitId;

    /// <summary>
    /// Seeded straight through the factory rather than the API.
    /// </summary>
    int Stock(int branchId = 1) => factory.Add(new ClinicStock { ClinicId = 1, ClinicBranchId = branchId, Name = "S" }).ClinicStockId;

    async Task<int> Setup()
    {
        var id = (await client.Post("/Unit/insert", new { name = "pack" })).Int("unitId");
        unitId = (await client.Post("/Drug/insert", new { name = "Stocked", drugUnit = new[] { new { unitId = id, price = 2m } } })).GetProperty("drugUnit")[0].Int("drugUnitId");
        return Stock();
    }

    /// <summary>
    /// Keys are derived from type: stockIncoming gives stockIncomingId and stockIncomingItem. An id
    /// of 0 is sent on insert.
    /// </summary>
    Dictionary<string, object> Document(string type, int stockId, decimal quantity, int id = 0) => new()
        { [type + "Id"] = id, ["clinicStockId"] = stockId, ["date"] = new DateTime(2032, 1, 1), [type + "Item"] = new[] { new { drugUnitId = unitId, quantity, price = 3m } } };

    /// <summary>
    /// Only the first letter is upper-cased for the route, so stockOutcoming posts to
    /// /StockOutcoming/insert.
    /// </summary>
    async Task<int> Insert(string type, int stockId, decimal quantity) =>
        (await client.Post($"/{char.ToUpper(type[0])}{type[1..]}/insert", Document(type, stockId, quantity))).Int(type + "Id");

    async Task<decimal> Balance(int stockId) =>
        (await client.Post("/StockTransactionReport/ActualStockDrug", new { clinicStockId = stockId })).EnumerateArray().Sum(r => r.GetProperty("quantity").GetDecimal());

    [Fact]
    public async Task IncomingAndOutgoing_RefuseGoingBelowZeroAndReverseOnEdit()
    {
        var stockId = await Setup();
        var incomingId = await Insert("stockIncoming", stockId, 10);
        // 10 came in, so taking out 11 would go below zero.
        Assert.Equal(400, await client.PostAsJsonAsync("/StockOutcoming/insert", Document("stockOutcoming", stockId, 11)).Code());
        var outcomingId = await Insert("stockOutcoming", stockId, 9);
        // With 9 taken out, lowering the incoming to 8 would leave −1 and deleting it would leave
        // −9, so both fail.
        Assert.Equal("400 400", $"{await client.PutAsJsonAsync("/StockIncoming/edit", Document("stockIncoming", stockId, 8, incomingId)).Code()} " +
            $"{await client.DeleteAsync($"/StockIncoming/delete/{incomingId}").Code()}");
        // Raising the incoming to 12 is allowed, leaving 12 − 9 = 3.
        await client.Put("/StockIncoming/edit", Document("stockIncoming", stockId, 12, incomingId));
        Assert.Equal(3, await Balance(stockId));
        Assert.Equal(outcomingId, (await client.Post("/StockOutcoming/Search", new { clinicStockId = stockId })).Row().Int("stockOutcomingId"));
        Assert.Equal("9", (await client.Post("/StockOutcoming/TotalWithdrawals", new { clinicStockId = stockId }))[0].Str("quantity"));
        await client.DeleteAsync($"/StockOutcoming/delete/{outcomingId}");
        // Deleting the outgoing puts its 9 back: 3 + 9 = 12.
        Assert.Equal(12, await Balance(stockId));
    }

    [Fact]
    public async Task Transfers_MoveAtOnceInABranchAndWaitForAnotherBranch()
    {
        // fromId and nearId share branch 1, while farId is in a newly added branch.
        var (fromId, nearId, farId) = (await Setup(), Stock(), Stock(factory.Add(new ClinicBranch { ClinicId = 1, Name = "far" }).ClinicBranchId));
        await Insert("stockIncoming", fromId, 10);
        async Task<int> Transfer(int to, decimal quantity) => (await client.Post("/StockTransfer/insert", new { fromClinicStockId = fromId, toClinicStockId = to,
            stockTransferItem = new[] { new { drugUnitId = unitId, quantity } } })).Int("stockTransferId");
        Task<int> Status(int stockTransferId, int status) => client.PostAsJsonAsync("/StockTransfer/ChangeStockTransferStatus", new { stockTransferId, status }).Code();
        var near = await Transfer(nearId, 4);
        // A same-branch transfer is not external, so it cannot be fetched that way.
        Assert.Equal(400, await client.GetAsync($"/StockTransfer/GetExternalTransferById/{near}").Code());
        var far = await Transfer(farId, 3);
        Assert.Equal(0, (await client.Get($"/StockTransfer/GetExternalTransferById/{far}")).Int("status"));
        // The near transfer lands at once with 4. The far one leaves the source but waits at
        // status 0, so the source holds 10 − 4 − 3 = 3 and far holds 0.
        Assert.Equal("3 4 0", $"{await Balance(fromId)} {await Balance(nearId)} {await Balance(farId)}");
        // Status 1 on the far transfer succeeds, and changing it again fails. A further 1-unit
        // transfer to far is then set to status 2.
        Assert.Equal("200 400 200", $"{await Status(far, 1)} {await Status(far, 2)} {await Status(await Transfer(farId, 1), 2)}");
        var settled = new { stockTransferId = far, fromClinicStockId = fromId, toClinicStockId = farId, stockTransferItem = new[] { new { drugUnitId = unitId, quantity = 3m } } };
        // Once its status is set, the transfer can no longer be edited or deleted.
        Assert.Equal("400 400", $"{await client.PutAsJsonAsync("/StockTransfer/edit", settled).Code()} {await client.DeleteAsync($"/StockTransfer/delete/{far}").Code()}");
        // Far now holds its 3, and the source reads 3 again, so the 1 unit set to status 2 went
        // back to it.
        Assert.Equal("3 3", $"{await Balance(fromId)} {await Balance(farId)}");
        // Both transfers to the far stock are counted.
        Assert.Equal(2, (await client.Post("/StockTransfer/Search", new { clinicStockId = farId })).Int("total"));
        // A client made by SignInWith() with no arguments gets 403.
        Assert.Equal(403, await (await factory.SignInWith()).PostAsJsonAsync("/StockTransfer/ChangeStockTransferStatus", new { stockTransferId = far, status = 1 }).Code());
    }

    [Fact]
    public async Task PurchaseInvoicesAndReturns_AddAndTakeStockUpToWhatIsReturnable()
    {
        var stockId = await Setup();
        var invoice = await client.Post("/PurchaseInvoice/insert", Document("purchaseInvoice", stockId, 5));
        var (id, code) = (invoice.Int("purchaseInvoiceId"), invoice.Int("code"));
        // Invoice codes are given out in sequence.
        Assert.Equal(code + 1, (await client.Post("/PurchaseInvoice/insert", Document("purchaseInvoice", stockId, 1))).Int("code"));
        object Return(decimal quantity) => new { purchaseInvoiceId = id, returnedPurchaseInvoiceItem = new[] { new { purchaseInvoiceItemId = invoice.GetProperty("purchaseInvoiceItem")[0].Int("purchaseInvoiceItemId"), quantity } } };
        var returned = await client.Post("/ReturnedPurchaseInvoice/insert", Return(2));
        // 15 = 5 × 3, 6 = 2 × 3, and the stock is 5 + 1 − 2 = 4.
        Assert.Equal("15 6 4", $"{invoice.Str("total")} {returned.Str("total")} {await Balance(stockId)}");
        Assert.True((await client.Post("/ReturnedPurchaseInvoice/Search", new { clinicStockId = stockId })).Int("total") > 0);
        var check = await client.Get($"/ReturnedPurchaseInvoice/CheckReturnedPurchaseInvoice/{code}/1");
        // 3 returnable = 5 bought − 2 returned.
        Assert.Equal("3", check.GetProperty("purchaseInvoiceItem")[0].Str("returnableQuantity"));
        // Returning 4 exceeds the 3 still returnable, an unknown code gets 400, and an invoice
        // with a return cannot be deleted.
        Assert.Equal("400 400 400", $"{await client.PostAsJsonAsync("/ReturnedPurchaseInvoice/insert", Return(4)).Code()} " +
            $"{await client.GetAsync("/ReturnedPurchaseInvoice/CheckReturnedPurchaseInvoice/999999/1").Code()} {await client.DeleteAsync($"/PurchaseInvoice/delete/{id}").Code()}");
        await client.DeleteAsync($"/ReturnedPurchaseInvoice/delete/{returned.Int("returnedPurchaseInvoiceId")}");
        // Deleting the return restores the stock to 5 + 1 = 6.
        Assert.Equal(6, await Balance(stockId));
    }

    [Fact]
    public async Task Reports_ShowBalancesValueAndTheRunningLog()
    {
        var filter = new { clinicStockId = await Setup() };
        await Insert("stockIncoming", filter.clinicStockId, 10);
        await Insert("stockOutcoming", filter.clinicStockId, 4);
        // 6 units are left, valued at the unit price 2 from Setup rather than the document price
        // 3: 6 × 2 = 12.
        Assert.Equal("6 12", (await client.Post("/StockTransactionReport/StocksBalance", filter))[0].Str("quantity", "value"));
        // The log shows the running balance after each movement: 10 in, then 4 out.
        Assert.Equal([10, 6], (await client.Post("/StockTransactionReport/StockTransactionLog", filter)).EnumerateArray().Select(m => m.GetProperty("balance").GetDecimal()));
        foreach (var report in new[] { "ActualStockDrugReport", "StockTransactionLogReport" })
            Assert.Contains("Stocked", await client.PostAsJsonAsync($"/StockTransactionReport/{report}", filter).Text());
    }
}
