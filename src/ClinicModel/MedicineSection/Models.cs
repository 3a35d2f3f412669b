/*
 * Defines a named medicine dose entry identified by its MedicineDoseId.
 */
namespace ClinicModel.MedicineSection
{
    public class MedicineDoseViewModel
    {
        public int MedicineDoseId { get; set; }
        public string Name { get; set; }
    }
}
