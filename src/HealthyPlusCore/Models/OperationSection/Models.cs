namespace HealthyPlusCore.Models.OperationSection
{
    public class OperationCategoryViewModel
    {
        public int OperationCategoryId { get; set; }
        public string Name { get; set; }
    }
    public class OperationSearchModel { }
    public class OperationViewModel { }
}
