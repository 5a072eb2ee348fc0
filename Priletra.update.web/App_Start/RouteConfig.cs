/*
 * Sets up MVC routing. Requests for .axd handlers are skipped, and every other path maps to
 * controller/action/id, with App/Index as the default.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace Priletra.update.web
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection Routes)
        {
            Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            Routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "App", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
