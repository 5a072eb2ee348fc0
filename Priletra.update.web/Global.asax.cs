/*
 * An empty ASP.NET application class with no handlers of its own.
 */
using System.Web;

namespace Priletra.update.web
{
    public class MvcApplication : HttpApplication
    {
    }
}
