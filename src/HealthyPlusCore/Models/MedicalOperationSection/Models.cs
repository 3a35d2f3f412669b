namespace HealthyPlusCore.Models.MedicalOperationSection
{
    public class MedicalOperationSearchModel { }
    public class MedicalOperationTypeViewModel
    {
        public int MedicalOperationTypeId { get; set; }
        public string Name { get; set; }
    }
    public class MedicalOperationViewModel { }
}
