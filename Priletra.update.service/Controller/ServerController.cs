/*
 * Lets administrators change the service's listening addresses, the Windows admin group, the cache
 * path and the SSL bindings, and serves a registry file that points clients at the update server.
 * Each setting is stored as a key/value row in the Configs table. Each action follows the same
 * order: open a short-lived context, insert or overwrite the rows, save, and only then copy the
 * values into the static WebServerConfiguration and UpdateServerConfiguration and restart
 * whichever listener is affected. UpdateSettings does all of this in one request and keeps
 * certificate bindings in step with the addresses through UpdateService. RegFile is an anonymous
 * download built from the stored update server address.
 */
using log4net;
using Newtonsoft.Json;
using Priletra.update.data;
using Priletra.update.data.Models;
using Priletra.update.service.Model;
using RazorEngine.Templating;
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;

namespace Priletra.update.service.Controller
{
    public class ServerController : ApiController
    {
        /// <summary>
        /// Static so that every controller instance shares one logger, since Web API creates a new
        /// controller for each request.
        /// </summary>
        internal static ILog Log = LogManager.GetLogger("ServerController");
        #region Aktionen
        /// <summary>
        /// ersetzt die Server-Adresse
        /// </summary>
        /// <param name="Address">Server-Adresse als https://hostname:8002/</param>
        [HttpPost]
        public void RestartWebServer([FromBody] string Address)
        {
            // Upsert by key: if no row exists one is created, otherwise its value is overwritten,
            // and both cases end in a single SaveChanges.
            using (var db = Context.NewContext())
            {
                var NewAddress = db.Configs.FirstOrDefault(X => X.ConfigKey == Config.Configurations.WebServerAddress);
                if (NewAddress == null)
                {
                    NewAddress = new Config() { ConfigKey = Config.Configurations.WebServerAddress, ConfigValue = Address };
                    db.Configs.Add(NewAddress);
                }
                else
                {
                    NewAddress.ConfigValue = Address;
                }
                db.SaveChanges();
                Log.Info("WebServerAddress changed: " + Address);
            }
            // The posted string is not validated anywhere. The database row is already committed
            // before the in-memory address changes and the listener restarts.
            WebServerConfiguration.ServerAddress = Address;
            WebServerConfiguration.RestartServer();
        }
        /// <summary>
        /// ersetzt die Server-Adresse
        /// </summary>
        /// <param name="Address">Server-Adresse als https://hostname:8001/</param>
        [HttpPost]
        public void RestartUpdateServer([FromBody] string Address)
        {
            // Same steps as RestartWebServer, but they act on the UpdateServerAddress row and on
            // UpdateServerConfiguration.
            using (var db = Context.NewContext())
            {
                var NewAddress = db.Configs.FirstOrDefault(X => X.ConfigKey == Config.Configurations.UpdateServerAddress);
                if (NewAddress == null)
                {
                    NewAddress = new Config() { ConfigKey = Config.Configurations.UpdateServerAddress, ConfigValue = Address };
                    db.Configs.Add(NewAddress);
                }
                else
                {
                    NewAddress.ConfigValue = Address;
                }
                db.SaveChanges();
                Log.Info("UpdateServerAddress changed: " + Address);
            }
            UpdateServerConfiguration.ServerAddress = Address;
            UpdateServerConfiguration.RestartServer();
        }
        /// <summary>
        /// ersetzt die Windows-Admingruppe; wenn der Name in der Domäne bekannt ist. Gibt aktuellen Gruppennamen zurück
        /// </summary>
        /// <param name="Role">Windows-Domain-Gruppe in der Domäne</param>
        /// <returns></returns>
        [HttpPost]
        public string ChangeAdminRole([FromBody] string Role)
        {
            // FindByIdentity returns null when no principal in the current domain matches Role. In
            // that case nothing is stored and the role that is already active is returned
            // unchanged.
            using var Domain = new PrincipalContext(ContextType.Domain);
            using var Group = Principal.FindByIdentity(Domain, Role);
            if (Group != null)
            {
                // The in-memory role changes before the database row is written. The returned
                // value is read from this static field.
                WebServerConfiguration.WindowsAuthenticationRole = Role;
                using (var Db = Context.NewContext())
                {
                    var RoleConfig = Db.Configs.FirstOrDefault(X => X.ConfigKey == Config.Configurations.AuthenticationRole);
                    if (RoleConfig == null)
                    {
                        RoleConfig = new Config() { ConfigKey = Config.Configurations.AuthenticationRole, ConfigValue = WebServerConfiguration.WindowsAuthenticationRole };
                        Db.Configs.Add(RoleConfig);
                    }
                    else
                    {
                        RoleConfig.ConfigValue = WebServerConfiguration.WindowsAuthenticationRole;
                    }
                    Db.SaveChanges();
                    Log.Info("AuthenticationRole changed: " + Role);
                }
            }
            return WebServerConfiguration.WindowsAuthenticationRole;
        }
        /// <summary>
        /// ändert die Konfiguration des Service
        /// </summary>
        /// <param name="Settings">Einstellungen des Service</param>
        /// <returns></returns>
        [HttpPost]
        public SettingsUpdate UpdateSettings([FromBody] SettingsUpdate Settings)
        {
            // The incoming settings are logged as JSON before any check, so rejected requests are
            // logged too.
            Log.Info("New settings:" + Environment.NewLine + JsonConvert.SerializeObject(Settings));
            // Only the scheme of the update address decides whether a thumbprint is required. The
            // prefix check is case-sensitive, and a null UpdateServer throws a
            // NullReferenceException here.
            bool IsSecure = Settings.UpdateServer.StartsWith("https");
            // Rejects an https update address without a thumbprint before any setting or binding
            // has changed.
            if (IsSecure && String.IsNullOrWhiteSpace(Settings.Fingerabdruck))
            {
                throw new ArgumentException("Missing SSL certificate");
            }
            // NewUpdateServer becomes true when the update address row is created or changed.
            // RestartServer becomes true when the web server must restart.
            var NewUpdateServer = false;
            var RestartServer = false;
            var NewRolle = Settings.AdminRoll;
            var NewRolleGiven = !String.IsNullOrWhiteSpace(NewRolle);
            Config path;
            using (var db = Context.NewContext())
            {
                // A non-empty role is applied only if the domain knows it; an unknown name is
                // silently ignored. An empty role deletes the stored row and clears the in-memory
                // role.
                if (NewRolleGiven)
                {
                    using var Domain = new PrincipalContext(ContextType.Domain);
                    using var Group = Principal.FindByIdentity(Domain, NewRolle);
                    if (Group != null)
                    {
                        WebServerConfiguration.WindowsAuthenticationRole = NewRolle;
                        var RoleConfig = db.Configs.FirstOrDefault(X => X.ConfigKey == Config.Configurations.AuthenticationRole);
                        if (RoleConfig == null)
                        {
                            RoleConfig = new Config() { ConfigKey = Config.Configurations.AuthenticationRole, ConfigValue = WebServerConfiguration.WindowsAuthenticationRole };
                            db.Configs.Add(RoleConfig);
                        }
                        else
                        {
                            RoleConfig.ConfigValue = WebServerConfiguration.WindowsAuthenticationRole;
                        }
                    }
                }
                else if (db.Configs.Any(X => X.ConfigKey == Config.Configurations.AuthenticationRole))
                {
                    // Any has just confirmed that a row exists. Single would still throw if
                    // several rows shared this key.
                    db.Configs.Remove(db.Configs.Single(X => X.ConfigKey == Config.Configurations.AuthenticationRole));
                    WebServerConfiguration.WindowsAuthenticationRole = null;
                }
                // The cache path is resolved in order: an empty request path falls back to the
                // stored path, then to the user's AppData folder. A missing directory is created,
                // and if creation throws the same fallback applies.
                path = db.Configs.FirstOrDefault(X => X.ConfigKey == Config.Configurations.CachePfad);
                if (string.IsNullOrWhiteSpace(Settings.Path))
                {
                    Settings.Path = path?.ConfigValue ?? Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                }
                else if (!Directory.Exists(Settings.Path))
                {
                    try
                    {
                        Directory.CreateDirectory(Settings.Path);
                    }
                    catch (Exception)
                    {
                        Settings.Path = path?.ConfigValue ?? Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    }
                }
                // The cache path row is written only when it is missing or different. Because the
                // resolved value is written back into Settings.Path, it also appears in the log
                // below.
                if (path == null)
                {
                    path = new Config() { ConfigKey = Config.Configurations.CachePfad, ConfigValue = Settings.Path };
                    db.Configs.Add(path);
                }
                else if (path.ConfigValue != Settings.Path)
                {
                    path.ConfigValue = Settings.Path;
                }
                // Update address upsert. A new or changed address sets NewUpdateServer.
                var NewAddress = db.Configs.FirstOrDefault(X => X.ConfigKey == Config.Configurations.UpdateServerAddress);
                if (NewAddress == null)
                {
                    NewAddress = new Config() { ConfigKey = Config.Configurations.UpdateServerAddress, ConfigValue = Settings.UpdateServer };
                    db.Configs.Add(NewAddress);
                    NewUpdateServer = true;
                    RestartServer = ((WebServerConfiguration.ServerAddress == UpdateServerConfiguration.ServerAddress && Settings.WebServer != Settings.UpdateServer) ||
                        (WebServerConfiguration.ServerAddress != UpdateServerConfiguration.ServerAddress && Settings.WebServer == Settings.UpdateServer));
                    // The certificate is bound to the new update address only for https with a
                    // thumbprint.
                    if (!String.IsNullOrWhiteSpace(Settings.Fingerabdruck) && IsSecure)
                    {
                        UpdateService.AddSSL(Settings.UpdateServer, Settings.Fingerabdruck);
                    }
                }
                else if (NewAddress.ConfigValue != Settings.UpdateServer)
                {
                    // The old https update address is unbound unless the new web address still
                    // uses it, so a shared binding survives.
                    if (NewAddress.ConfigValue != Settings.WebServer && NewAddress.ConfigValue.StartsWith("https"))
                    {
                        UpdateService.RemoveSSL(NewAddress.ConfigValue);
                    }
                    NewAddress.ConfigValue = Settings.UpdateServer;
                    NewUpdateServer = true;
                    RestartServer = ((WebServerConfiguration.ServerAddress == UpdateServerConfiguration.ServerAddress && Settings.WebServer != Settings.UpdateServer) ||
                        (WebServerConfiguration.ServerAddress != UpdateServerConfiguration.ServerAddress && Settings.WebServer == Settings.UpdateServer));

                    if (!String.IsNullOrWhiteSpace(Settings.Fingerabdruck) && IsSecure)
                    {
                        UpdateService.AddSSL(Settings.UpdateServer, Settings.Fingerabdruck);
                    }
                }
                // Web address upsert. Any new or changed web address always forces a web server
                // restart.
                var NewWebServerAddress = db.Configs.FirstOrDefault(X => X.ConfigKey == Config.Configurations.WebServerAddress);
                if (NewWebServerAddress == null)
                {
                    NewWebServerAddress = new Config() { ConfigKey = Config.Configurations.WebServerAddress, ConfigValue = Settings.WebServer };
                    db.Configs.Add(NewWebServerAddress);
                    RestartServer = true;
                    // A web address equal to the update address is skipped here, because the
                    // update address branch handles the binding for that address.
                    if (Settings.WebServer != Settings.UpdateServer && !String.IsNullOrWhiteSpace(Settings.Fingerabdruck) && Settings.WebServer.StartsWith("https"))
                    {
                        UpdateService.AddSSL(Settings.WebServer, Settings.Fingerabdruck);
                    }
                }
                else if (NewWebServerAddress.ConfigValue != Settings.WebServer)
                {
                    // The old https web address is unbound unless the new update address still
                    // uses it.
                    if (NewWebServerAddress.ConfigValue != Settings.UpdateServer && NewWebServerAddress.ConfigValue.StartsWith("https"))
                    {
                        UpdateService.RemoveSSL(NewWebServerAddress.ConfigValue);
                    }
                    if (Settings.WebServer != Settings.UpdateServer && !String.IsNullOrWhiteSpace(Settings.Fingerabdruck) && Settings.WebServer.StartsWith("https"))
                    {
                        UpdateService.AddSSL(Settings.WebServer, Settings.Fingerabdruck);
                    }
                    NewWebServerAddress.ConfigValue = Settings.WebServer;
                    RestartServer = true;
                }
                // No address changed, so only the certificates are reconciled. With a thumbprint,
                // each https address whose current binding, as reported by GetSSL, differs is
                // unbound and rebound.
                if (!RestartServer && !NewUpdateServer)
                {
                    if (!String.IsNullOrWhiteSpace(Settings.Fingerabdruck))
                    {
                        if (IsSecure && UpdateService.GetSSL(Settings.UpdateServer) != Settings.Fingerabdruck)
                        {
                            UpdateService.RemoveSSL(Settings.UpdateServer);
                            UpdateService.AddSSL(Settings.UpdateServer, Settings.Fingerabdruck);
                        }
                        if (Settings.WebServer != Settings.UpdateServer && Settings.WebServer.StartsWith("https") && UpdateService.GetSSL(Settings.WebServer) != Settings.Fingerabdruck)
                        {
                            UpdateService.RemoveSSL(Settings.WebServer);
                            UpdateService.AddSSL(Settings.WebServer, Settings.Fingerabdruck);
                        }
                    }
                    else
                    {
                        // Without a thumbprint, RemoveSSL is called for both addresses whatever
                        // their scheme. Because of the check above, this branch is reached only
                        // when the update address is not https.
                        UpdateService.RemoveSSL(Settings.UpdateServer);
                        UpdateService.RemoveSSL(Settings.WebServer);
                    }
                }
                // All database changes are committed together here, after the certificate calls
                // above have already run.
                db.SaveChanges();
                Log.Info("Settings changed:" + Environment.NewLine + JsonConvert.SerializeObject(Settings));
            }
            // A web restart always uses the new web address. The update server restarts separately
            // only when its address differs from the web address; when the two are equal, only the
            // web server restart is issued.
            if (RestartServer)
            {
                if (NewUpdateServer)
                {
                    UpdateServerConfiguration.ServerAddress = Settings.UpdateServer;
                }
                WebServerConfiguration.ServerAddress = Settings.WebServer;
                WebServerConfiguration.RestartServer();
                if (UpdateServerConfiguration.ServerAddress != WebServerConfiguration.ServerAddress)
                {
                    UpdateServerConfiguration.RestartServer();
                }
            }
            else if (NewUpdateServer)
            {
                UpdateServerConfiguration.ServerAddress = Settings.UpdateServer;
                UpdateServerConfiguration.RestartServer();
            }

            // The result reflects the in-memory state after the changes, not the request. The
            // thumbprint is read for the web address and Path comes from the stored row.
            var Result = new SettingsUpdate()
            {
                AdminRoll = WebServerConfiguration.WindowsAuthenticationRole,
                UpdateServer = UpdateServerConfiguration.ServerAddress,
                WebServer = WebServerConfiguration.ServerAddress,
                Fingerabdruck = UpdateService.GetSSL(WebServerConfiguration.ServerAddress),
                WebServerRestarted = RestartServer,
                Path = path?.ConfigValue
            };
            Log.Info("Return SettingsUpdate:" + Environment.NewLine + JsonConvert.SerializeObject(Result));
            return Result;
        }

        #endregion

        #region download 
        /// <summary>
        /// baut eine Registry-Datei mit der Serveradresse zusammen
        /// </summary>
        /// <param name="Id">0: managed ab 0.0.0.0; 1: managed ab x.x.0.0; 2: fast ab 0.0.0.0; 3: pilot ab 0.0.0.0</param>
        /// <returns>Rücgabe der Registry-Datei als Download</returns>
        [HttpGet, HttpPost, AllowAnonymous]
        public async Task<HttpResponseMessage> RegFile(int? Id)
        {
            // The stored update address has * and + replaced by the local host name, since both
            // are wildcard hosts in HTTP URL prefixes. Without a row, url is null and the registry
            // value becomes an empty string.
            string url;
            using (var ctx = Context.NewContext())
            {
                url = ctx.Configs.Where(X => X.ConfigKey == Config.Configurations.UpdateServerAddress).
                    Select(X => X.ConfigValue).FirstOrDefault()?.Replace("*", Dns.GetHostName()).Replace("+", Dns.GetHostName());                    
            }
            // A verbatim string, so the leading spaces of the indented lines and the source file's
            // line endings become part of the file content.
            var RegKeyString = @"Windows Registry Editor Version 5.00
                             [HKEY_CURRENT_USER\Software\Seltania GmbH\Priletra.life\Settings\Common]
                             ""UpdateServiceAddress""=""" + url + @"""
                             ""UpdateModusFixed""=";
            // A null Id, 0 or any unknown value writes UpdateModusFixed=0 with no UpdateModus. Ids
            // 1 to 3 fix the mode; for example, Id=2 appends dword:00000001 followed by
            // "UpdateModus" = "Fast".
            if (Id.HasValue)
            {
                switch (Id.Value)
                {
                    // default shares the case 0 body, so out-of-range ids behave like 0.
                    default:
                    case 0:
                        RegKeyString += "dword:00000000\r\n";
                        break;
                    case 1:
                        RegKeyString += @"dword:00000001
	                            ""UpdateModus"" = ""Slow""" + "\r\n";
                        break;
                    case 2:
                        RegKeyString += @"dword:00000001
	                                ""UpdateModus"" = ""Fast""
	                                ";
                        break;
                    case 3:
                        RegKeyString += @"dword:00000001
	                                ""UpdateModus"" = ""Pilot""
	                                ";
                        break;
                }
            }
            else
            {
                RegKeyString += "dword:00000000\r\n";
            }
            // UTF-8 without a byte order mark; false disables the preamble.
            var bytes = new UTF8Encoding(false).GetBytes(RegKeyString);
            HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.OK);
            MemoryStream stream = new MemoryStream();
            await stream.WriteAsync(bytes, 0, bytes.Length);
            await stream.FlushAsync();
            // The stream is rewound after writing; otherwise StreamContent would start reading at
            // the end and send an empty body.
            stream.Position = 0;
            response.Content = new StreamContent(stream);
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // The attachment disposition with a file name makes browsers save the response as
            // PriletraUpdate.reg instead of displaying it.
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = "PriletraUpdate.reg" };
            return response;
        }
        #endregion
    }
}
