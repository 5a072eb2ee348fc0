/*
 * Runs the program's HTTP servers, either as a Windows service or in a console loop, and manages
 * SSL certificate bindings with netsh. Every start first calls LoadConfiguration, which converts
 * the database, copies the server addresses and authentication role into the static configuration
 * classes and deletes unfinished cache entries. StartServers then starts the web server and, only
 * when the addresses differ, the separate update server. Each server runs in a WaitingThread whose
 * factory calls StartServer, which gives null on failure and records the update server's error
 * message.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using log4net;
using Microsoft.Owin.Hosting;
using Priletra.update.data;
using Priletra.update.data.Models;

namespace Priletra.update.service
{
    public class UpdateService : ServiceBase
    {
        private static readonly ILog Log = LogManager.GetLogger("UpdateService");
        /// <summary>
        /// Finds "Zertifikathash" in netsh output and captures the first 40 letters or digits after
        /// the next colon, skipping any other characters in between; case is ignored.
        /// </summary>
        private static readonly Regex ThumbprintRegEx = new Regex(@"Zertifikathash[^:]*:[^0-9a-z]*(?<Thumbprint>[0-9a-z]{40})", RegexOptions.IgnoreCase);
        private static UpdateService Service;
        /// <summary>
        /// These lambdas read ServerAddress only when a thread starts its server, so addresses set
        /// by LoadConfiguration apply to the next start.
        /// </summary>
        private static readonly WaitingThread WebServer = new WaitingThread(() => StartServer<WebServerConfiguration>(WebServerConfiguration.ServerAddress));
        private static readonly WaitingThread UpdateServer = new WaitingThread(() => StartServer<UpdateServerConfiguration>(UpdateServerConfiguration.ServerAddress));

        public UpdateService()
        {
            ServiceName = WebServerConfiguration.SERVICE_NAME;
            // Close uses this static reference, so it needs an instance to have been constructed
            // first, as in service mode.
            Service = this;
        }

        protected override void OnStart(string[] Args)
        {
            LoadConfiguration();
            StartServers();
        }

        protected override void OnStop()
        {
            StopServers();
        }

        public static void Restart()
        {
            StopServers();
            StartServers();
        }

        public static void Close()
        {
            Service.Stop();
        }

        /// <summary>
        /// Konsolenbetrieb: startet die Server neu, bis StopServer aufgerufen wird
        /// </summary>
        internal static void RunConsole()
        {
            LoadConfiguration();
            // Each pass marks both servers as running and polls every 200 ms until a flag is
            // cleared. A cleared web server flag stops the web server, the update server is always
            // stopped, and the next pass starts both again.
            while (WebServerConfiguration.KeepRunning)
            {
                WebServerConfiguration.Running = true;
                UpdateServerConfiguration.Running = true;
                StartServers();
                while (WebServerConfiguration.Running && UpdateServerConfiguration.Running)
                {
                    Thread.Sleep(200);
                }
                if (!WebServerConfiguration.Running)
                {
                    WebServer.StopThread();
                }
                UpdateServer.StopThread();
            }
        }

        private static void LoadConfiguration()
        {
            try
            {
                Context.ConvertDatabase();
            }
            catch (Exception E)
            {
                Log.Error("Konvertierung der Datenbank fehlgeschlagen", E);
            }
            using (var Db = Context.NewContext())
            {
                var Configs = Db.Configs.ToArray();
                WebServerConfiguration.ServerAddress = Configs.Where(X => X.ConfigKey == Config.Configurations.WebServerAddress).Select(X => X.ConfigValue).FirstOrDefault() ?? WebServerConfiguration.ServerAddress;
                UpdateServerConfiguration.ServerAddress = Configs.Where(X => X.ConfigKey == Config.Configurations.UpdateServerAddress).Select(X => X.ConfigValue).FirstOrDefault() ?? UpdateServerConfiguration.ServerAddress;
                // Unlike the addresses, this has no fallback: a missing row sets the role to null.
                WebServerConfiguration.WindowsAuthenticationRole = Configs.Where(X => X.ConfigKey == Config.Configurations.AuthenticationRole).Select(X => X.ConfigValue).FirstOrDefault();
                // beim Start lädt keine Anfrage herunter: nicht fertige Cache-Einträge stammen von abgebrochenen Downloads
                Db.UpdateCache.RemoveRange(Db.UpdateCache.Where(X => !X.IsDownloaded));
                Db.SaveChanges();
            }
        }

        private static void StartServers()
        {
            WebServer.StartThread();
            if (UpdateServerConfiguration.ServerAddress != WebServerConfiguration.ServerAddress)
            {
                UpdateServer.StartThread();
            }
        }

        private static void StopServers()
        {
            WebServer.StopThread();
            UpdateServer.StopThread();
        }

        /// <summary>
        /// Gives the running server, whose disposal stops it, or null when starting fails. Only the
        /// update server's outcome is kept in ServerError, which is cleared on success.
        /// </summary>
        private static IDisposable StartServer<TStartup>(string Address)
        {
            try
            {
                var Server = WebApp.Start<TStartup>(Address);
                Log.Info("Server gestartet: " + Address);
                if (typeof(TStartup) == typeof(UpdateServerConfiguration))
                {
                    UpdateServerConfiguration.ServerError = null;
                }
                return Server;
            }
            catch (Exception E)
            {
                Log.Error("Server konnte nicht gestartet werden: " + Address, E);
                if (typeof(TStartup) == typeof(UpdateServerConfiguration))
                {
                    UpdateServerConfiguration.ServerError = E.Message;
                }
                return null;
            }
        }

        public static void AddSSL(string Address, string Thumbprint)
        {
            // The doubled braces wrap the GUID in curly braces for appid, and each call registers
            // a fresh GUID.
            Netsh($"http add sslcert {SslBinding(Address)} certhash={Thumbprint} appid={{{Guid.NewGuid()}}}");
        }

        public static void RemoveSSL(string Address)
        {
            Netsh($"http delete sslcert {SslBinding(Address)}");
        }

        public static string GetSSL(string Address)
        {
            var Match = ThumbprintRegEx.Match(Netsh($"http show sslcert {SslBinding(Address)}"));
            return Match.Success ? Match.Groups["Thumbprint"].Value : null;
        }

        private static string SslBinding(string Address)
        {
            var Url = new Uri(Address.Replace("*", "0.0.0.0").Replace("+", "0.0.0.0"));
            return (IPAddress.TryParse(Url.Host, out _) ? "ipport=" : "hostnameport=") + Url.Host + ":" + Url.Port;
        }

        private static string Netsh(string Arguments)
        {
            var Info = new ProcessStartInfo("netsh", Arguments)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var Process = System.Diagnostics.Process.Start(Info))
            {
                // All output is read before WaitForExit so the process cannot block on a full
                // output pipe. The exit code is not checked, and the output is returned as it is.
                var Output = Process.StandardOutput.ReadToEnd();
                Process.WaitForExit();
                Log.Info("netsh " + Arguments + ": " + Output);
                return Output;
            }
        }
    }
}
