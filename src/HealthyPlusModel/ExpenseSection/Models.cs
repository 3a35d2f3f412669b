/*
 * Expenses booked against a category and a branch, both Restrict, so neither can be deleted while
 * an expense uses it. ClinicLockerId is optional and has no navigation, so these classes make no
 * foreign key for it.
 */
using HealthyPlusModel.ClinicSection;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusModel.ExpenseSection
{
    public class Expense
    {
        public int ExpenseId { get; set; }
        public int ClinicId { get; set; }
        public int ExpenseCategoryId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public ExpenseCategory ExpenseCategory { get; set; }
        public int ClinicBranchId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public ClinicBranch ClinicBranch { get; set; }
        public int? ClinicLockerId { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }
    public class ExpenseCategory
    {
        public int ExpenseCategoryId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A per-category flag; an expense reaches it only through ExpenseCategoryId.
        /// </summary>
        public bool IsOperatingCost { get; set; }
    }
}
