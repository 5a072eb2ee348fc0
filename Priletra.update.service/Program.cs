/*
 * Sets the app domain's virtual path to the root and loads log4net settings from the application
 * configuration before either mode starts. Console mode also sets NoService, which makes a restart
 * end the console wait loop instead of calling UpdateService.Restart.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using log4net.Config;

namespace Priletra.update.service
{
    internal static class Program
    {
        /// <summary>
        /// Startet den Windows-Dienst oder, mit --console, das Konsolenprogramm
        /// </summary>
        private static void Main(string[] Args)
        {
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            XmlConfigurator.Configure();
            if (Args.Contains("--console"))
            {
                WebServerConfiguration.NoService = true;
                UpdateService.RunConsole();
            }
            else
            {
                ServiceBase.Run(new UpdateService());
            }
        }
    }
}
