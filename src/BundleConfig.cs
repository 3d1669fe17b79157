/*
 * Registers no bundles; the method leaves the collection unchanged.
 */
using System.Web;
using System.Web.Optimization;

namespace services.mvc.api
{
    public class BundleConfig
    {
        public static void RegisterBundles(BundleCollection bundles)
        {
        }
    }
}
