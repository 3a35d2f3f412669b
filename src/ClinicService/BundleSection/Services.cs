namespace ClinicService.BundleSection
{
    public interface IBundleService { }
    public class BundleService : IBundleService { }
}
