namespace ClinicModel.MedicineSection
{
    public class MedicineDoseViewModel { }
}
