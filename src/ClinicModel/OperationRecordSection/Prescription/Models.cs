/*
 * Defines a prescription line, plus a template line that inherits every field of it without adding
 * any, so both share one shape.
 */
namespace ClinicModel.OperationRecordSection.Prescription
{
    public class OperationRecordPrescriptionItemViewModel
    {
        public int PrescriptionDrugId { get; set; }
        public string PrescriptionDrugName { get; set; }
        public string Dose { get; set; }
        public string Duration { get; set; }
        public string Notes { get; set; }
    }
    public class PrescriptionTemplateItemViewModel : OperationRecordPrescriptionItemViewModel { }
}
