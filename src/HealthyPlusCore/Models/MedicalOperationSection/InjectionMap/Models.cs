/*
 * Client models for the injection map: body zones, marks placed on them, a search by patient and
 * the save requests. The save requests replace all of an operation's marks or diet zones at once.
 */
namespace HealthyPlusCore.Models.MedicalOperationSection.InjectionMap
{
    public class BodyZoneViewModel
    {
        public int BodyZoneId { get; set; }
        public string Name { get; set; }
    }
    /// <summary>
    /// X and Y give the mark's position. Ownership and creation stamps other than CreatedDate are
    /// set by the server on save, not read from this model.
    /// </summary>
    public class PatientInjectionMarkViewModel
    {
        public int MedicalOperationId { get; set; }
        public int BodyZoneId { get; set; }
        public decimal X { get; set; }
        public decimal Y { get; set; }
        public string Product { get; set; }
        public decimal? Units { get; set; }
        public DateTime CreatedDate { get; set; }
    }
    public class PatientInjectionMarkSearchModel
    {
        public int PatientId { get; set; }
        /// <summary>
        /// Null searches every zone of the patient.
        /// </summary>
        public int? BodyZoneId { get; set; }
    }
    public class SaveDietHistoryBodyZonesModel
    {
        public int MedicalOperationId { get; set; }
        /// <summary>
        /// Repeated ids are saved once, and a null or empty list clears the operation's zones.
        /// </summary>
        public List<int> BodyZoneIds { get; set; }
    }
    public class SavePatientInjectionMarksModel
    {
        public int MedicalOperationId { get; set; }
        /// <summary>
        /// A null or empty list removes all of the operation's marks.
        /// </summary>
        public List<PatientInjectionMarkViewModel> Marks { get; set; }
    }
}
