namespace HealthyPlusModel.BundleSection;

public class Bundle
{
    public int BundleId { get; set; }
    public int ClinicId { get; set; }
    public string Name { get; set; }
    public decimal Price { get; set; }
    public bool IsLocked { get; set; }
    /// <summary>
    /// BundleItem.BundleId makes this a required relationship, so the items are deleted with their
    /// bundle.
    /// </summary>
    public List<BundleItem> BundleItems { get; set; } = new();
}
public class BundleItem
{
    public int BundleItemId { get; set; }
    public int BundleId { get; set; }
    public int? OperationId { get; set; }
    public int? DrugId { get; set; }
    public int? IncludedBundleId { get; set; }
    public int Count { get; set; }
    public decimal Price { get; set; }
}
