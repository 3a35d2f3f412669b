/*
 * Names a drug, one of its units and a decimal quantity for an operation.
 */
namespace ClinicModel.OperationSection
{
    public class OperationDrugViewModel
    {
        public int OperationDrugId { get; set; }
        public int DrugId { get; set; }
        public int DrugUnitId { get; set; }
        public decimal Quantity { get; set; }
    }
}
