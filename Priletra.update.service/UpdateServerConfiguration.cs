/*
 * Holds the address and run state of the separate update server and is its OWIN startup class,
 * which routes only to the Installation controller. RestartServer returns at once and acts about
 * 500 ms later on a thread-pool task.
 */
using System.Threading.Tasks;
using System.Web.Http;
using Owin;

namespace Priletra.update.service
{
    public class UpdateServerConfiguration
    {
        internal static string ServerAddress = "http://*:6060/";
        internal static bool Running = false;
        internal static string ServerError;

        public static void RestartServer()
        {
            Task.Delay(500).ContinueWith(T =>
            {
                if (WebServerConfiguration.NoService)
                {
                    // In console mode, clearing these flags ends RunConsole's wait loop, which
                    // then stops the servers and starts them again.
                    WebServerConfiguration.Running = false;
                    Running = false;
                }
                else
                {
                    UpdateService.Restart();
                }
            });
        }

        /// <summary>
        /// Configuration of the separate OWIN update server
        /// </summary>
        /// <param name="AppBuilder">Owin app builder</param>
        public void Configuration(IAppBuilder AppBuilder)
        {
            var WebApiConfiguration = new HttpConfiguration();
            // With the controller fixed to Installation, a request for
            // "GetAllowedWorkstationProperties" calls that action, and id may be left out.
            WebApiConfiguration.Routes.MapHttpRoute("UpdaterApi", "{action}/{id}", new { controller = "Installation", id = RouteParameter.Optional });
            WebApiConfiguration.Formatters.XmlFormatter.UseXmlSerializer = true;
            AppBuilder.UseWebApi(WebApiConfiguration);
        }
    }
}
