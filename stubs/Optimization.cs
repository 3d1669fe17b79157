// Stand-in for System.Web.Optimization (its NuGet package is not served here): the service bundles nothing.
namespace System.Web.Optimization
{
    public class BundleCollection
    {
    }

    public static class BundleTable
    {
        public static BundleCollection Bundles = new BundleCollection();
    }
}
