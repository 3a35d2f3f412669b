namespace HealthyPlusModel.ExpenseSection
{
    public class Expense { }
    public class ExpenseCategory
    {
        public int ExpenseCategoryId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
}
