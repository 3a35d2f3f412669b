namespace HealthyPlusModel.BundleSection
{
    public class Bundle { }
    public class BundleItem { }
}
