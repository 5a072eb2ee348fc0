/*
 * Registers MVC's HandleErrorAttribute as a global filter, so unhandled action exceptions go
 * through its error handling.
 */
using System.Web;
using System.Web.Mvc;

namespace Priletra.update.web
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection Filters)
        {
            Filters.Add(new HandleErrorAttribute());
        }
    }
}
