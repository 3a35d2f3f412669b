namespace ClinicModel.BundleSection
{
    public class BundleItemViewModel { }
    public class BundleSearchModel { }
    public class BundleViewModel { }
}
