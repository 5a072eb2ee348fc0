using System.Web;
using System.Web.Optimization;

namespace Priletra.update.web
{
    public class BundleConfig
    {
        // For more information on bundling, visit https://go.microsoft.com/fwlink/?LinkId=301862
        public static void RegisterBundles(BundleCollection Bundles)
        {
            // The {version} placeholder matches whichever jQuery file version is present, so
            // upgrading the script needs no change here.
            Bundles.Add(new Bundle("~/bundles/jquery").Include(
                        "~/Scripts/jquery-{version}.js"));

            Bundles.Add(new Bundle("~/bundles/jqueryval").Include(
                        "~/Scripts/jquery.validate*"));

            // Use the development version of Modernizr to develop with and learn from. Then, when you're
            // ready for production, use the build tool at https://modernizr.com to pick only the tests you need.
            Bundles.Add(new Bundle("~/bundles/modernizr").Include(
                        "~/Scripts/modernizr-*"));

            // Plain Bundle applies no minifying transform, so these map files are served as they
            // are under their own virtual paths.
            Bundles.Add(new Bundle("~/bundles/bootstrap.js.map").Include(
                        "~/Scripts/bootstrap.js.map"));

            Bundles.Add(new Bundle("~/bundles/bootstrap.min.js.map").Include(
                        "~/Scripts/bootstrap.min.js.map"));

            Bundles.Add(new Bundle("~/bundles/bootstrap").Include(
                        "~/Scripts/bootstrap.js"));

            // StyleBundle minifies the CSS; site.css is listed after bootstrap.css so its rules
            // can override Bootstrap's.
            Bundles.Add(new StyleBundle("~/Content/css").Include(
                     "~/Content/bootstrap.css",
                      "~/Content/site.css"));
        }
    }
}
