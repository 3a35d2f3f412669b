/*
 * Models for medical operations: paged search filters, the type lookup and the operation record
 * shared by every medical page.
 */
namespace HealthyPlusCore.Models.MedicalOperationSection
{
    public class MedicalOperationSearchModel : BaseSearchModel
    {
        public int? PatientId { get; set; }
        public int? MedicalOperationTypeId { get; set; }
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
    }
    public class MedicalOperationTypeViewModel
    {
        public int MedicalOperationTypeId { get; set; }
        public string Name { get; set; }
    }
    /// <summary>
    /// On insert the id is ignored and the type is taken from the page service. The patient and any
    /// operation record must belong to the caller's clinic.
    /// </summary>
    public class MedicalOperationViewModel
    {
        public int MedicalOperationId { get; set; }
        public int ClinicBranchId { get; set; }
        public int MedicalOperationTypeId { get; set; }
        public int PatientId { get; set; }
        /// <summary>
        /// Optional. When set, the record must belong to the same patient.
        /// </summary>
        public int? OperationRecordId { get; set; }
        public DateTime Date { get; set; }
        public string Complaint { get; set; }
        public string Diagnosis { get; set; }
        public string Treatment { get; set; }
        public string Note { get; set; }
    }
}
