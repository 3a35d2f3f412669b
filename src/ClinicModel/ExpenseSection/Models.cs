namespace ClinicModel.ExpenseSection
{
    public class ExpenseCategoryViewModel
    {
        public int ExpenseCategoryId { get; set; }
        public string Name { get; set; }
    }
    public class ExpenseSearchModel { }
    public class ExpenseViewModel { }
}
