namespace HealthyPlusModel.MedicalOperationSection
{
    public class MedicalOperation { }
    public class MedicalOperationType
    {
        public int MedicalOperationTypeId { get; set; }
        public string Name { get; set; }
    }
}
