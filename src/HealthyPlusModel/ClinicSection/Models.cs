/*
 * Clinic structure and money records: a clinic has branches, banks and config rows, and branches
 * have lockers, rooms and stock. Every class other than Clinic carries ClinicId as a plain int
 * with no navigation, so these classes configure no foreign key for it. Cash movements and
 * locker-to-locker transfers point at lockers with Restrict, so a locker that either still
 * references cannot be deleted.
 */
using HealthyPlusCore.Enums;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusModel.ClinicSection
{
    public class Clinic
    {
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class ClinicBank
    {
        public int ClinicBankId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class ClinicBranch
    {
        public int ClinicBranchId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class ClinicConfig
    {
        public int ClinicConfigId { get; set; }
        public int ClinicId { get; set; }
        /// <summary>
        /// Value holds the setting as text. For the General type, Seed stores a serialized
        /// GeneralConfig JSON object here, so readers deserialize Value according to ConfigType.
        /// </summary>
        public ClinicConfigTypeEnum ConfigType { get; set; }
        public string Value { get; set; }
    }
    public class ClinicBranchOperationBalance
    {
        public int ClinicBranchOperationBalanceId { get; set; }
        public int ClinicId { get; set; }
        public int ClinicBranchId { get; set; }
        public int OtherBranchId { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; }
    }
    public class ClinicMoneyTransfer
    {
        public int ClinicMoneyTransferId { get; set; }
        public int ClinicId { get; set; }
        public int FromClinicLockerId { get; set; }
        /// <summary>
        /// Two restricted links to the same entity type; the matching FromClinicLockerId and
        /// ToClinicLockerId names keep the two relations apart.
        /// </summary>
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public ClinicLocker FromClinicLocker { get; set; }
        public int ToClinicLockerId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public ClinicLocker ToClinicLocker { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; }
        public bool Settlement { get; set; }
    }
    /// <summary>
    /// One movement of cash into (positive Amount) or out of (negative Amount) a locker, made by the
    /// document its TransactionType and SourceId name.
    /// </summary>
    public class ClinicMoneyTransaction
    {
        public int ClinicMoneyTransactionId { get; set; }
        public int ClinicId { get; set; }
        public int ClinicBranchId { get; set; }
        public int ClinicLockerId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public ClinicLocker ClinicLocker { get; set; }
        public MoneyTransactionTypeEnum TransactionType { get; set; }
        /// <summary>
        /// A nullable id whose table depends on TransactionType; nothing here ties it to an entity,
        /// so it has no foreign key.
        /// </summary>
        public int? SourceId { get; set; }
        /// <summary>
        /// The sign carries the direction: rows of +150 and -40 on one locker add up to 110 held
        /// from those two movements.
        /// </summary>
        public decimal Amount { get; set; }
        public PaymentMethodEnum PaymentMethod { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }
    public class ClinicLocker
    {
        public int ClinicLockerId { get; set; }
        public int ClinicId { get; set; }
        public int ClinicBranchId { get; set; }
        public string Name { get; set; }
    }
    public class ClinicRoom
    {
        public int ClinicRoomId { get; set; }
        public int ClinicId { get; set; }
        public int ClinicBranchId { get; set; }
        public string Name { get; set; }
    }
    public class ClinicStock
    {
        public int ClinicStockId { get; set; }
        public int ClinicId { get; set; }
        public int ClinicBranchId { get; set; }
        public string Name { get; set; }
    }
}
