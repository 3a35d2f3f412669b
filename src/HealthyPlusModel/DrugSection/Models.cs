/*
 * Drugs with an optional category and company and the units they are priced in. Each DrugUnit
 * pairs a drug with a unit, a price and a ConversionFactor that is 1 unless set. The Unit link is
 * Restrict, so a unit still used by any drug cannot be deleted.
 */
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusModel.DrugSection
{
    public class Drug
    {
        public int DrugId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public int? DrugCategoryId { get; set; }
        public DrugCategory DrugCategory { get; set; }
        public int? DrugCompanyId { get; set; }
        public DrugCompany DrugCompany { get; set; }
        public bool IsLocked { get; set; }
        /// <summary>
        /// Starts as an empty list, so code can add units to a new Drug without a null check.
        /// </summary>
        public List<DrugUnit> DrugUnit { get; set; } = new();
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }
    public class DrugCategory
    {
        public int DrugCategoryId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class DrugCompany
    {
        public int DrugCompanyId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class DrugUnit
    {
        public int DrugUnitId { get; set; }
        public int DrugId { get; set; }
        /// <summary>
        /// This required link has no DeleteBehavior, so EF Core's default cascades and deleting a
        /// drug deletes its unit rows.
        /// </summary>
        public Drug Drug { get; set; }
        public int UnitId { get; set; }
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public Unit Unit { get; set; }
        public decimal Price { get; set; }
        public decimal ConversionFactor { get; set; } = 1;
    }
    public class Unit
    {
        public int UnitId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
}
