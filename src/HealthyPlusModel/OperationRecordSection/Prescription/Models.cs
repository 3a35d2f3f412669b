/*
 * Entity classes for a prescription written on an operation record, the drug catalog it draws
 * from, and reusable templates whose items have the same shape. The unique index on
 * OperationRecordId lets each operation record have at most one prescription. Both prescription
 * items and template items restrict deletes of their PrescriptionDrug, so a catalog drug that is
 * still used by any item can't be removed.
 */
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusModel.OperationRecordSection.Prescription
{
    /// <summary>
    /// Unique, so inserting a second prescription for the same OperationRecordId is rejected by the
    /// database.
    /// </summary>
    [Index(nameof(OperationRecordId), IsUnique = true)]
    public class OperationRecordPrescription
    {
        public int OperationRecordPrescriptionId { get; set; }
        public int ClinicId { get; set; }
        public int OperationRecordId { get; set; }
        public OperationRecord OperationRecord { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Starts empty, so items can be added to a new prescription without a null check.
        /// </summary>
        public List<OperationRecordPrescriptionItem> Items { get; set; } = new();
    }
    public class OperationRecordPrescriptionItem
    {
        public int OperationRecordPrescriptionItemId { get; set; }
        public int OperationRecordPrescriptionId { get; set; }
        public int PrescriptionDrugId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public PrescriptionDrug PrescriptionDrug { get; set; }
        /// <summary>
        /// Dose, Duration and Notes are free text for each item, not numbers.
        /// </summary>
        public string Dose { get; set; }
        public string Duration { get; set; }
        public string Notes { get; set; }
    }
    public class PrescriptionDrug
    {
        public int PrescriptionDrugId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
        public string Form { get; set; }
        public string Strength { get; set; }
    }
    public class PrescriptionTemplate
    {
        public int PrescriptionTemplateId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Flags a template as removed while keeping its row and items.
        /// </summary>
        public bool IsDeleted { get; set; }
        public List<PrescriptionTemplateItem> Items { get; set; } = new();
    }
    public class PrescriptionTemplateItem
    {
        public int PrescriptionTemplateItemId { get; set; }
        public int PrescriptionTemplateId { get; set; }
        public int PrescriptionDrugId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public PrescriptionDrug PrescriptionDrug { get; set; }
        public string Dose { get; set; }
        public string Duration { get; set; }
        public string Notes { get; set; }
    }
}
