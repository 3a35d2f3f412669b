/*
 * Base shapes and entity classes for stock movement. StockDocument gives a document its clinic,
 * stock, date and note; StockItem gives a line its drug unit and quantity; Consumable adds clinic,
 * stock, date and price, so a line can stand without a stock document. Incoming, outgoing and
 * transfer documents each own a line list that starts empty. StockBalance holds a quantity per
 * stock and drug unit, and StockTransaction logs single movements by type and SourceId. Both
 * restrict deletes of their ClinicStock and DrugUnit, so a stock or unit that still has such rows
 * can't be removed.
 */
using HealthyPlusCore.Enums;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.DrugSection;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusModel.StockTransactionSection
{
    public class OrderRequest { }
    public class OrderRequestItem { }
    public class StockDocumentClassification { }
    /// <summary>
    /// Abstract, so only derived documents such as StockIncoming or PurchaseInvoice can be created.
    /// </summary>
    public abstract class StockDocument
    {
        public int ClinicId { get; set; }
        public int ClinicStockId { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
    }
    /// <summary>
    /// Abstract base for every document line; it has no key of its own, so each derived line
    /// declares one.
    /// </summary>
    public abstract class StockItem
    {
        public int DrugUnitId { get; set; }
        public decimal Quantity { get; set; }
    }
    /// <summary>
    /// Extends StockItem, so a consumable carries DrugUnitId and Quantity plus its own clinic,
    /// stock, date and price.
    /// </summary>
    public abstract class Consumable : StockItem
    {
        public int ClinicId { get; set; }
        public int ClinicStockId { get; set; }
        public DateTime Date { get; set; }
        public decimal Price { get; set; }
    }
    public class StockIncoming : StockDocument
    {
        public int StockIncomingId { get; set; }
        public List<StockIncomingItem> StockIncomingItem { get; set; } = new();
    }
    public class StockIncomingItem : StockItem
    {
        public int StockIncomingItemId { get; set; }
        public int StockIncomingId { get; set; }
    }
    public class StockOutcoming : StockDocument
    {
        public int StockOutcomingId { get; set; }
        public List<StockOutcomingItem> StockOutcomingItem { get; set; } = new();
    }
    public class StockOutcomingItem : StockItem
    {
        public int StockOutcomingItemId { get; set; }
        public int StockOutcomingId { get; set; }
    }
    /// <summary>
    /// Not a StockDocument: it has two stock ids, one to move from and one to move to, instead of a
    /// single ClinicStockId.
    /// </summary>
    public class StockTransfer
    {
        public int StockTransferId { get; set; }
        public int ClinicId { get; set; }
        public int FromClinicStockId { get; set; }
        public int ToClinicStockId { get; set; }
        public bool IsExternal { get; set; }
        /// <summary>
        /// The transfer's state is stored on the document as an enum value.
        /// </summary>
        public StockTransferStatusEnum Status { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
        public List<StockTransferItem> StockTransferItem { get; set; } = new();
    }
    public class StockTransferItem : StockItem
    {
        public int StockTransferItemId { get; set; }
        public int StockTransferId { get; set; }
    }

    public class StockBalance
    {
        public int StockBalanceId { get; set; }
        public int ClinicId { get; set; }
        public int ClinicStockId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public ClinicStock ClinicStock { get; set; }
        public int DrugUnitId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public DrugUnit DrugUnit { get; set; }
        /// <summary>
        /// The quantity currently held for this DrugUnitId in this ClinicStockId.
        /// </summary>
        public decimal Quantity { get; set; }
    }

    /// <summary>One movement of a document: a positive quantity goes into the stock, a negative one out.</summary>
    public class StockTransaction
    {
        public int StockTransactionId { get; set; }
        public int ClinicId { get; set; }
        public StockTransactionTypeEnum TransactionType { get; set; }
        /// <summary>
        /// Together with TransactionType, SourceId names the document the movement came from.
        /// </summary>
        public int SourceId { get; set; }
        public int ClinicStockId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public ClinicStock ClinicStock { get; set; }
        public int DrugUnitId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public DrugUnit DrugUnit { get; set; }
        /// <summary>
        /// Signed: a row with Quantity -3 takes three units of DrugUnitId out of ClinicStockId, and
        /// +3 puts three in.
        /// </summary>
        public decimal Quantity { get; set; }
        public DateTime Date { get; set; }
        public string CreatedId { get; set; }
    }
}
