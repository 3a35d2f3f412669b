/*
 * Per-item bundle usage for a patient (count, remaining, value, paid) and a settlement of paid,
 * consumed and refundable money.
 */
namespace HealthyPlusCore.Models.PatientSection.PatientBundleSection;

public class PatientBundleItemViewModel
{
    public int BundleItemId { get; set; }
    public int Count { get; set; }
    public int Remaining { get; set; }
    public decimal Value { get; set; }
    public decimal Paid { get; set; }
}
public class PatientBundleSettlementViewModel
{
    public decimal Paid { get; set; }
    public decimal Consumed { get; set; }
    public decimal Refundable { get; set; }
}
