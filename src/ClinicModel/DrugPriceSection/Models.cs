/*
 * Pairs a price-update request, addressed by DrugUnitId, with a read model that adds drug and unit
 * names.
 */
namespace ClinicModel.DrugPriceSection
{
    public class UpdateDrugUnitPriceModel
    {
        public int DrugUnitId { get; set; }
        public decimal Price { get; set; }
    }
    public class DrugPriceViewModel
    {
        public int DrugUnitId { get; set; }
        public int DrugId { get; set; }
        public string DrugName { get; set; }
        public int UnitId { get; set; }
        public string UnitName { get; set; }
        public decimal Price { get; set; }
    }
}
