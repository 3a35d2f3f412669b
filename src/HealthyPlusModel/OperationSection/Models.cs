/*
 * Entity classes for the clinic's catalog of operations and their categories, plus the drug
 * quantities each operation is set up with, stored as OperationDrug rows keyed by OperationId.
 */
namespace HealthyPlusModel.OperationSection
{
    public class Operation
    {
        public int OperationId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
        public int OperationCategoryId { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// Nullable, so an operation can have no default duration.
        /// </summary>
        public int? DefaultDuration { get; set; }
        public bool IsLock { get; set; }
        /// <summary>
        /// Not initialized, so it stays null until it is assigned or loaded.
        /// </summary>
        public List<OperationDrug> OperationDrugs { get; set; }
    }
    public class OperationCategory
    {
        public int OperationCategoryId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class OperationDrug
    {
        public int OperationDrugId { get; set; }
        public int OperationId { get; set; }
        public int DrugId { get; set; }
        public int DrugUnitId { get; set; }
        public decimal Quantity { get; set; }
    }
}
