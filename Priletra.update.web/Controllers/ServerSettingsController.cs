/*
 * Builds the settings page. It reads the web server address, cache path, update server and
 * authentication role from the Configs table into ViewData. It then runs netsh to find the
 * thumbprint of the certificate bound to the web server's host and port. Finally it lists the
 * certificates in the local machine's personal store that have a private key, so the view can mark
 * the bound one. ServerReg turns the address into netsh arguments, ThumbprintRegEx picks the hash
 * out of netsh's output, and both sides keep thumbprints in lowercase so they can be compared.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Management;
using System.Web.Mvc;
using Priletra.update.data;
using Priletra.update.web.Models;

namespace Priletra.update.web.Controllers
{
    public class ServerSettingsController : Controller
    {
        private static readonly Regex ServerReg = new Regex(@"https?://(?<Host>\*|\+|(?<IP>([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])|(([a-zA-Z0-9]|[a-zA-Z0-9][a-zA-Z0-9\-]*[a-zA-Z0-9])\.)*([A-Za-z0-9]|[A-Za-z0-9][A-Za-z0-9\-]*[A-Za-z0-9])):(?<Port>[1-5]?[0-9]{1,4}|6[0-4][0-9]{3}|65[0-4][0-9]{2}|655[0-2][0-9]|6553[0-5])/", RegexOptions.Compiled);
        /// <summary>
        /// Matches a netsh output line whose label begins with Zertifikathash and captures the next
        /// 40 characters after the colon as the thumbprint, ignoring case.
        /// </summary>
        private static readonly Regex ThumbprintRegEx = new Regex(@"Zertifikathash[^:]*:[^0-9a-z]*(?<Thumbprint>[0-9a-z]{40})", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// View model holding the bound thumbprint in lowercase (empty when none was found) and the
        /// certificates offered for selection.
        /// </summary>
        public class SettingsModel
        {
            public String SelectedCertificate { get; set; }
            public Certificate[] Certificates { get; set; }
        }

        public ActionResult Index()
        {
            ViewData["Title"] = "Priletra.Update - Einstellungen";

            String WebServer,CachePfad, UpdateServer,AuthenticationRole;

            using (var Ctx = Context.NewContext())
            {
                // Each setting is the ConfigValue of the first row with that key, or null when no
                // row exists.
                WebServer=Ctx.Configs.Where(X => X.ConfigKey == data.Models.Config.Configurations.WebServerAddress).Select(X => X.ConfigValue).FirstOrDefault();
                ViewData["WebServer"] = WebServer;
                // DefaultIfEmpty supplies the folder under application data only when no CachePfad
                // row exists; an existing row with a null value still yields null.
                CachePfad = Ctx.Configs.Where(X => X.ConfigKey == data.Models.Config.Configurations.CachePfad).Select(X => X.ConfigValue).DefaultIfEmpty(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Seltania GmbH\\Priletra.update")).FirstOrDefault();
                ViewData["CachePfad"] = CachePfad;
                UpdateServer = Ctx.Configs.Where(X => X.ConfigKey == data.Models.Config.Configurations.UpdateServerAddress).Select(X => X.ConfigValue).FirstOrDefault();
                ViewData["UpdateServer"] = UpdateServer;
                AuthenticationRole=Ctx.Configs.Where(X => X.ConfigKey == data.Models.Config.Configurations.AuthenticationRole).Select(X => X.ConfigValue).FirstOrDefault();
                ViewData["AuthenticationRole"] = AuthenticationRole;

            }

            // OpenExistingOnly opens the store without creating it; the using declaration keeps it
            // open until the model has been built below.
            using var Store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            Store.Open(OpenFlags.OpenExistingOnly);
            string SelectedCert = String.Empty;

            var match = ServerReg.Match(WebServer??"http://*:6060/");
            if (match.Success)
            {
                string name = (match.Groups["Host"].Value == "*" || match.Groups["Host"].Value == "+") ?
                        "ipport=0.0.0.0" : !string.IsNullOrWhiteSpace(match.Groups["IP"].Value) ?
                        $"ipport={match.Groups["IP"].Value}" : $"hostnameport={match.Groups["Host"].Value}";
                var info = new ProcessStartInfo("netsh", $"http show sslcert {name}:{match.Groups["Port"].Value}")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
                using (var Netsh = Process.Start(info))
                using (var stdout = Netsh?.StandardOutput)
                {
                    // If Process.Start returned null, stdout is null and the null-propagating
                    // condition evaluates to false, so the loop is skipped.
                    while (!stdout?.EndOfStream??false)
                    {
                        // Reading stops at the first matching line.
                        var thumb = ThumbprintRegEx.Match(stdout.ReadLine() ?? string.Empty);
                        if (thumb.Success)
                        {
                            SelectedCert = thumb.Groups["Thumbprint"].Value;
                            break;
                        }
                    }
                }
            }

            return View(
                new SettingsModel()
                {
                    SelectedCertificate = SelectedCert.ToLower(),
                    Certificates = Store.Certificates.OfType<X509Certificate2>().Where(X => X.HasPrivateKey)
                .Select(X => {
                    // The effective and expiration dates are parsed from their display strings to
                    // build the name suffix.
                    var Ab = DateTime.Parse(X.GetEffectiveDateString());
                    var Bis = DateTime.Parse(X.GetExpirationDateString());
                    return new Certificate()
                    {
                        Fingerprint = X.Thumbprint?.ToLower(),
                        Dns = X.GetNameInfo(X509NameType.DnsName, false),
                        DnsAlt = X.GetNameInfo(X509NameType.DnsFromAlternativeName, false),
                        Name = (String.IsNullOrWhiteSpace(X.FriendlyName) ? (X.Subject.StartsWith("CN=") ? X.Subject.Substring(3) : X.Subject) : X.FriendlyName) +
                            (Ab.Date == Bis.Date ? $" ({Ab.ToShortDateString()} {Ab.ToShortTimeString()} - {Bis.ToShortTimeString()})" : $" ({Ab.ToShortDateString()} - {Bis.ToShortDateString()})"),
                        Valid = X.Verify(),
                    };
                })
                .OrderBy(X => X.Valid)
                .ToArray()
                });
        }
    }
}
