namespace ClinicModel.DrugPriceSection
{
    public class UpdateDrugUnitPriceModel { }
}
