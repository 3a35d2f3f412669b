/*
 * A medical operation records a patient's complaint, diagnosis, treatment and note on a date, and
 * each MedicalOperationPage subclass attaches to one through MedicalOperationId. Its type comes
 * from a lookup that Seed fills from configuration. The patient link is Restrict, so a patient
 * with operations cannot be deleted.
 */
using HealthyPlusModel.PatientSection;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusModel.MedicalOperationSection
{
    public class MedicalOperation
    {
        public int MedicalOperationId { get; set; }
        public int ClinicId { get; set; }
        public int ClinicBranchId { get; set; }
        public int MedicalOperationTypeId { get; set; }
        public int PatientId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public Patient Patient { get; set; }
        /// <summary>
        /// Optional and without a navigation, so this class makes no foreign key to the operation
        /// record.
        /// </summary>
        public int? OperationRecordId { get; set; }
        public DateTime Date { get; set; }
        public string Complaint { get; set; }
        public string Diagnosis { get; set; }
        public string Treatment { get; set; }
        public string Note { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }
    public class MedicalOperationType
    {
        public int MedicalOperationTypeId { get; set; }
        public string Name { get; set; }
    }
}
