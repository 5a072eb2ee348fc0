/*
 * Renders the connection settings page with the update server address from the configuration
 * table, filled in with this machine's host name.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Web;
using System.Web.Mvc;
using Priletra.update.data;
using Priletra.update.data.Models;
using Priletra.update.web.Models;

namespace Priletra.update.web.Controllers
{
    public class ConnectionController : Controller
    {
        public ActionResult Index()
        {
            ViewData["Title"] = "Priletra.Update - Verbindungseinstellungen";

            string Name = Dns.GetHostName();
            // Falls back to visible placeholder text when the host name is empty.
            Name = string.IsNullOrWhiteSpace(Name) ? "[Servername/IP]" : Name;

            using (Context Db = Context.NewContext())
            {
                // The stored address may use * or + as host placeholders, and both are replaced by
                // Name. If no config row exists, ViewData holds null.
                ViewData["UpdateServiceURL"] = Db.Configs
                    .Where(X => X.ConfigKey == Config.Configurations.UpdateServerAddress)
                    .Select(X => X.ConfigValue)
                    .FirstOrDefault()
                    ?.Replace("*", Name)
                    .Replace("+", Name);
            }

            return View();
        }
    }
}
