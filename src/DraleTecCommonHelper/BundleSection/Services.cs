/*
 * Declares an empty bundle helper interface and an empty class that implements it.
 */
namespace DraleTecCommonHelper.BundleSection
{
    public interface IBundleCommonHelper { }
    public class BundleCommonHelper : IBundleCommonHelper { }
}
