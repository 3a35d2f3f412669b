/*
 * Defines the drug catalogue shapes. A drug holds optional category and company keys plus a list
 * of per-unit entries, and the search model filters on name, code, category and company.
 */
using HealthyPlusCore.Models;

namespace ClinicModel.DrugSection
{
    public class DrugCategoryViewModel
    {
        public int DrugCategoryId { get; set; }
        public string Name { get; set; }
    }
    public class DrugCompanyViewModel
    {
        public int DrugCompanyId { get; set; }
        public string Name { get; set; }
    }
    public class DrugSearchModel : BaseSearchModel
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public int? DrugCategoryId { get; set; }
        public int? DrugCompanyId { get; set; }
    }
    public class DrugUnitViewModel
    {
        public int DrugUnitId { get; set; }
        public int DrugId { get; set; }
        public int UnitId { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// Defaults to 1 when a caller does not set it, so a new unit starts as a one-to-one
        /// conversion.
        /// </summary>
        public decimal ConversionFactor { get; set; } = 1;
    }
    public class DrugViewModel
    {
        public int DrugId { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public int? DrugCategoryId { get; set; }
        public int? DrugCompanyId { get; set; }
        public bool IsLocked { get; set; }
        /// <summary>
        /// Starts as an empty list, so units can be added without a null check unless a caller
        /// assigns null.
        /// </summary>
        public List<DrugUnitViewModel> DrugUnit { get; set; } = new();
    }
    public class UnitViewModel
    {
        public int UnitId { get; set; }
        public string Name { get; set; }
    }
}
