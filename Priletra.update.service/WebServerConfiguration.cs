/*
 * Holds static settings for the web server and builds its OWIN pipeline. RestartServer and
 * StopServer, after a delay, either change static run flags or call UpdateService, and
 * ChangeServerAddress stores a new address and then restarts. Configuration empties the global MVC
 * filter, route and bundle tables and registers MVC areas and routes through WebApplication. It
 * then maps the Web API routes, sets HttpListener authentication, creates the Razor engine and
 * installs MvcHandler ahead of Web API.
 */
using log4net.Appender;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Owin;
using Priletra.update.service.MvcHandler;
using Priletra.update.web;
using RazorEngine;
using RazorEngine.Configuration;
using RazorEngine.Text;
using RazorEngine.Templating;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Optimization;
using System.Web.Routing;
using System.Xml.Serialization;

namespace Priletra.update.service
{
    public class WebServerConfiguration
    {
        internal const string SERVICE_NAME = "Priletra.update.service";
        /// <summary>
        /// Starts equal to UpdateServerConfiguration.ServerAddress, and Configuration maps the
        /// installation API only while the two still match.
        /// </summary>
        internal static string ServerAddress=UpdateServerConfiguration.ServerAddress;
        public static AuthenticationMethods Authentication = AuthenticationMethods.Basic;
        public static string WindowsAuthenticationRole;
        public static bool DigestAuthenticationAllowed;
        public static string AuthenticationUsername;
        public static string AuthenticationPassHash;
        public static bool BasicAuthenticationAllowed;
        public static string BasicAuthenticationUsername;
        public static string BasicAuthenticationPasswort;
        internal static bool NoService = false;
        internal static bool KeepRunning = true;
        internal static bool Running=false;

        /// <summary>
        /// Returns at once, and the work runs on a task after 500 ms. With NoService set, only
        /// flags change: Running is cleared here and in UpdateServerConfiguration while KeepRunning
        /// stays true, whereas StopServer sets KeepRunning to false.
        /// </summary>
        public static void RestartServer()
        {
            Task.Delay(500).ContinueWith(T =>
            {
                if (NoService)
                {
                    KeepRunning = true;
                    Running = false;
                    UpdateServerConfiguration.Running = false;
                }
                else
                {
                    UpdateService.Restart();
                }
            });
        }

        public static void StopServer()
        {
            Task.Delay(500).ContinueWith(T =>
            {
                if (NoService)
                {
                    KeepRunning = false;
                    Running = false;
                    UpdateServerConfiguration.Running = false;
                }
                else
                {
                    UpdateService.Close();
                }
            });
        }

        public static void ChangeServerAddress(string NewAddress)
        {
            // Configuration compares this value with UpdateServerConfiguration.ServerAddress, so
            // any other address leaves the Installation routes out.
            ServerAddress = NewAddress;
            RestartServer();
        }

        public enum AuthenticationMethods
        {
            None,
            Basic,
            WindowsRole,
            ClientCertificate
        }

        /// <summary>
        /// Configuration of the OWIN web application server
        /// </summary>
        /// <param name="AppBuilder">Owin app builder</param>
        public void Configuration(IAppBuilder AppBuilder)
        {
            // These tables are static, so they are cleared before WebApplication fills them; a
            // second Configuration run would otherwise add duplicate filters, routes and bundles.
            GlobalFilters.Filters.Clear();
            RouteTable.Routes.Clear();
            BundleTable.Bundles.Clear();
            MvcHandler.MvcHandler.WebApiConfiguration = new HttpConfiguration();
            // Created only for the registrations its constructor makes; the instance is not kept.
            new WebApplication();
            MvcHandler.MvcHandler.WebApiConfiguration.Routes.MapHttpRoute("ServerApi", "ServerApi/{action}/{id}", new { controller = "Server", id = RouteParameter.Optional });
            if (ServerAddress == UpdateServerConfiguration.ServerAddress)
            {
                // Catch-all {action}/{id} route to the Installation controller, mapped after
                // ServerApi so that ServerApi paths match first.
                MvcHandler.MvcHandler.WebApiConfiguration.Routes.MapHttpRoute("UpdaterApi", "{action}/{id}", new { controller = "Installation", id = RouteParameter.Optional });
            }
            AppBuilder.SetDefaultSignInAsAuthenticationType("NTLM");
            MvcHandler.MvcHandler.WebApiConfiguration.Formatters.XmlFormatter.UseXmlSerializer = true;
            var listener = (HttpListener)AppBuilder.Properties["System.Net.HttpListener"];
            // The cast requires the OWIN host to expose an HttpListener. NTLM together with
            // Anonymous lets requests without credentials in while still allowing Windows sign-in.
            listener.AuthenticationSchemes = AuthenticationSchemes.Ntlm | AuthenticationSchemes.Anonymous;

            TemplateServiceConfiguration MvcConfiguration = new TemplateServiceConfiguration();
            MvcConfiguration.Language = Language.CSharp;
            MvcConfiguration.EncodedStringFactory = new MvcStringFactory();
            MvcConfiguration.Debug = true;
            MvcConfiguration.BaseTemplateType = typeof(MvcTemplateBase<>);
            MvcConfiguration.TemplateManager = new MvcTemplateManager();
            // Loads the System.Web and MVC assemblies into the current AppDomain before the Razor
            // service is created.
            AppDomain.CurrentDomain.Load(Assembly.GetAssembly(typeof(System.Web.HtmlString)).FullName);
            AppDomain.CurrentDomain.Load(Assembly.GetAssembly(typeof(System.Web.Mvc.HtmlHelper)).FullName);
            AppDomain.CurrentDomain.Load(Assembly.GetAssembly(typeof(System.Web.Mvc.Html.ValueExtensions)).FullName);
            Engine.Razor = RazorEngineService.Create(MvcConfiguration);
            // Added before UseWebApi, so MvcHandler sees each request first and is given next to
            // pass it on.
            AppBuilder.Use((IOwinContext env, Func<Task> next) => MvcHandler.MvcHandler.Handle(env, next));
            AppBuilder.UseWebApi(MvcHandler.MvcHandler.WebApiConfiguration);
        }

        private class WebApplication : MvcApplication
        {
            public WebApplication()
            {
                // Creates each type in the web assembly that can be assigned to AreaRegistration
                // and registers its area in RouteTable.Routes before RouteConfig adds its routes,
                // so area routes are tried first.
                foreach (Type T in Assembly.GetAssembly(typeof(MvcApplication)).GetTypes().Where(X => typeof(AreaRegistration).IsAssignableFrom(X)).ToArray()) { var R=(AreaRegistration)Activator.CreateInstance(T);var RC= new AreaRegistrationContext(R.AreaName, RouteTable.Routes);R.RegisterArea(RC); }
                FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
                RouteConfig.RegisterRoutes(RouteTable.Routes);
                BundleConfig.RegisterBundles(BundleTable.Bundles);
                
            }
        }
    }
}
