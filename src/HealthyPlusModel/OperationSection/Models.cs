namespace HealthyPlusModel.OperationSection
{
    public class Operation
    {
        public int OperationId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
        public int OperationCategoryId { get; set; }
        public decimal Price { get; set; }
        public int Duration { get; set; }
    }
    public class OperationCategory
    {
        public int OperationCategoryId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class OperationDrug { }
}
