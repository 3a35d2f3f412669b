/*
 * Lookup entity for named medicine doses, kept as a separate list for each clinic.
 */
namespace HealthyPlusModel.MedicineSection
{
    public class MedicineDose
    {
        public int MedicineDoseId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
}
