namespace HealthyPlusModel.MedicineSection
{
    public class MedicineDose { }
}
