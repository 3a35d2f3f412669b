/*
 * Describes a bundle and its line items: BundleViewModel holds the header and a list of
 * BundleItemViewModel entries, each pointing at an operation, a drug or another bundle through
 * three nullable keys.
 */
using HealthyPlusCore.Models;

namespace ClinicModel.BundleSection;

public class BundleItemViewModel
{
    public int BundleItemId { get; set; }
    public int? OperationId { get; set; }
    public int? DrugId { get; set; }
    public int? IncludedBundleId { get; set; }
    public int Count { get; set; }
    public decimal Price { get; set; }
}
public class BundleSearchModel : BaseSearchModel
{
    public string Name { get; set; }
}
public class BundleViewModel
{
    public int BundleId { get; set; }
    public string Name { get; set; }
    public decimal Price { get; set; }
    public bool IsLocked { get; set; }
    public List<BundleItemViewModel> BundleItems { get; set; }
}
