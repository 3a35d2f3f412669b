/*
 * Defines expense categories, expense rows and an expense search filter whose date range, category
 * and branch criteria are each optional.
 */
using HealthyPlusCore.Models;

namespace ClinicModel.ExpenseSection
{
    public class ExpenseCategoryViewModel
    {
        public int ExpenseCategoryId { get; set; }
        public string Name { get; set; }
        public bool IsOperatingCost { get; set; }
    }
    public class ExpenseSearchModel : BaseSearchModel
    {
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public int? ExpenseCategoryId { get; set; }
        public int? ClinicBranchId { get; set; }
    }
    public class ExpenseViewModel
    {
        public int ExpenseId { get; set; }
        public int ExpenseCategoryId { get; set; }
        public int ClinicBranchId { get; set; }
        /// <summary>
        /// The locker key is nullable while category and branch are required, so an expense can be
        /// recorded without a locker.
        /// </summary>
        public int? ClinicLockerId { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
    }
}
