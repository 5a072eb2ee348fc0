/*
 * Serves as the base class for RazorEngine templates and gives them the members MVC views use:
 * ViewData, TempData, ViewBag, Html, Url, Scripts and Styles. The constructor takes all view state
 * from MvcHandler.MvcTemplateViewContext, so that context must be set before a template is
 * constructed. Templates built while it holds one context share its ViewData and TempData objects.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using RazorEngine.Templating;

namespace Priletra.update.service.MvcHandler {
    public class MvcTemplateBase<T> : TemplateBase<T>, IViewDataContainer {
        public MvcTemplateBase() {
            Scripts = new ScriptsWrapper();
            Styles = new StylesWrapper();

            ViewData = MvcHandler.MvcTemplateViewContext.ViewData;
            TempData = MvcHandler.MvcTemplateViewContext.TempData;
            // A non-null View of a type other than RazorView makes the constructor throw
            // InvalidCastException.
            View = (RazorView)MvcHandler.MvcTemplateViewContext.View;
            ViewContext = MvcHandler.MvcTemplateViewContext;
            ViewBag = MvcHandler.MvcTemplateViewContext.ViewBag;

            // The template passes itself as the second argument; it implements IViewDataContainer
            // through its ViewData property.
            Html = new MvcHtmlHelper<T>(MvcHandler.MvcTemplateViewContext, this);
            Url = new UrlHelper(MvcHandler.MvcTemplateViewContext.RequestContext);
        }

        public ScriptsWrapper Scripts { get; }
        public StylesWrapper Styles { get; }
        public ViewDataDictionary ViewData { get; set; }
        public TempDataDictionary TempData { get; set; }
        public RazorView View { get; set; }
        public ViewContext ViewContext { get; set; }
        public object ViewBag { get; }
        public MvcHtmlHelper<T> Html { get; set; }
        public UrlHelper Url { get; set; }

        /// <summary>
        /// Instance wrappers around the static System.Web.Optimization helpers, so templates can
        /// call Scripts.Render(...) and Styles.Url(...) as members.
        /// </summary>
        public class ScriptsWrapper {
            public IHtmlString Render(params string[] Paths) {
                return System.Web.Optimization.Scripts.Render(Paths);
            }

            public IHtmlString Url(string VirtualPath) {
                return System.Web.Optimization.Scripts.Url(VirtualPath);
            }
        }

        public class StylesWrapper {
            public IHtmlString Render(params string[] Paths) {
                return System.Web.Optimization.Styles.Render(Paths);
            }

            public IHtmlString Url(string VirtualPath) {
                return System.Web.Optimization.Styles.Url(VirtualPath);
            }
        }
    }
}
