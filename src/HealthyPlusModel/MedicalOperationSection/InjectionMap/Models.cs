/*
 * Body zones and the marks placed on them for a medical operation. Injection marks carry a
 * position, product and units, and diet histories list the zones they cover. BodyZone has no
 * ClinicId, so the list Seed inserts is shared by every clinic in the database.
 */
using HealthyPlusCore.Enums;

namespace HealthyPlusModel.MedicalOperationSection.InjectionMap
{
    public class BodyZone
    {
        public int BodyZoneId { get; set; }
        public string Name { get; set; }
    }
    public class PatientInjectionMark
    {
        public int PatientInjectionMarkId { get; set; }
        public int ClinicId { get; set; }
        public int MedicalOperationId { get; set; }
        public MedicalOperation MedicalOperation { get; set; }
        public int BodyZoneId { get; set; }
        public BodyZone BodyZone { get; set; }
        public decimal X { get; set; }
        public decimal Y { get; set; }
        public string Product { get; set; }
        public decimal? Units { get; set; }
        public string CreatedId { get; set; }
        /// <summary>
        /// Records which kind of user made the mark, which CreatedId alone does not say.
        /// </summary>
        public UserTypeEnum CreatedUserType { get; set; }
        public DateTime CreatedDate { get; set; }
    }
    public class DietHistoryBodyZone
    {
        public int DietHistoryBodyZoneId { get; set; }
        public int ClinicId { get; set; }
        public int MedicalOperationId { get; set; }
        public MedicalOperation MedicalOperation { get; set; }
        public int BodyZoneId { get; set; }
        public BodyZone BodyZone { get; set; }
    }
}
