// Stands in for System.Web.Optimization's Scripts and Styles: one tag per bundle or file path.
using System.Linq;

namespace System.Web.Optimization
{
    public static class Scripts
    {
        public static IHtmlString Render(params string[] Paths)
        {
            return new HtmlString(string.Join("\r\n", Paths.Select(P => "<script src=\"" + Url(P) + "\"></script>")));
        }

        public static IHtmlString Url(string VirtualPath)
        {
            // Only strips the tilde, without the library's app-root mapping or bundle version
            // query.
            return new HtmlString(VirtualPath.StartsWith("~/") ? VirtualPath.Substring(1) : VirtualPath);
        }
    }

    public static class Styles
    {
        public static IHtmlString Render(params string[] Paths)
        {
            return new HtmlString(string.Join("\r\n", Paths.Select(P => "<link href=\"" + Url(P) + "\" rel=\"stylesheet\"/>")));
        }

        public static IHtmlString Url(string VirtualPath)
        {
            return Scripts.Url(VirtualPath);
        }
    }
}
