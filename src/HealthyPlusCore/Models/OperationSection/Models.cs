/*
 * Client models for operations, their categories and paged search, including the drugs linked to
 * each operation.
 */
using ClinicModel.OperationSection;

namespace HealthyPlusCore.Models.OperationSection
{
    public class OperationCategoryViewModel
    {
        public int OperationCategoryId { get; set; }
        public string Name { get; set; }
    }
    public class OperationSearchModel : BaseSearchModel
    {
        public string Name { get; set; }
        public int? OperationCategoryId { get; set; }
    }
    public class OperationViewModel
    {
        public int OperationId { get; set; }
        public string Name { get; set; }
        public int OperationCategoryId { get; set; }
        public decimal Price { get; set; }
        public int? DefaultDuration { get; set; }
        public bool IsLock { get; set; }
        public List<OperationDrugViewModel> OperationDrugs { get; set; }
    }
}
