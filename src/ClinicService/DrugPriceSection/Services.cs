namespace ClinicService.DrugPriceSection
{
    public interface IDrugPriceService { }
    public interface IDrugService { }
    public class DrugPriceService : IDrugPriceService { }
    public class DrugService : IDrugService { }
}
