/*
 * Builds the update-permission page. It may ping the configured update server, but at most once
 * per interval. It loads one record per base update with its download state and collects the
 * Active Directory groups reachable from the domain's computer accounts. It then merges these with
 * stored permission rows into a JSON map of permissions per group. GetGroups runs one directory
 * search and passes each computer entry to GetGroupsRekursiv, which follows memberof links upward
 * into a shared name-to-SID dictionary. Index does all of this within one database context and
 * hands the results to the view through UpdatePermissions.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.DirectoryServices;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Web.Helpers;
using System.Web.Mvc;
using Priletra.update.data;
using Priletra.update.web.Models;
using PermissionToUpdate = Priletra.update.data.Models.UpdatePermission.PermissionToUpdate;

namespace Priletra.update.web.Controllers
{
    public class UpdatePermissionController : Controller
    {
        /// <summary>
        /// Time of the last server ping attempt; static, so it is shared by every request in the
        /// process and not per user.
        /// </summary>
        public static DateTime? LastLoad;

        /// <summary>
        /// Minimum gap between pings: 3600000 ms is one hour.
        /// </summary>
        public static int MinAutoLoadIntervalMs = 3600000;
        private AdGroup[] GetGroups()
        {
            using (var MyDE = new DirectoryEntry("LDAP://" + Environment.UserDomainName))
            {
                using (var MySearcher = new DirectorySearcher(MyDE))
                {
                    // Matches computer accounts, whose objectClass chain includes User.
                    MySearcher.Filter = ("(&(objectClass=User)(objectCategory=Computer))");

                    MySearcher.PropertiesToLoad.Add("objectSID");
                    MySearcher.PropertiesToLoad.Add("name");
                    // Extends both the client and server time limits by 20 minutes beyond their
                    // current values, for the domain-wide search.
                    MySearcher.ClientTimeout = MySearcher.ClientTimeout.Add(new TimeSpan(0, 20, 0));
                    MySearcher.ServerTimeLimit = MySearcher.ServerTimeLimit.Add(new TimeSpan(0, 20, 0));
                    var LGroups = new Dictionary<string, string>();
                    using var Results = MySearcher.FindAll();
                    foreach (SearchResult S in Results) {
                        using var Computer = S.GetDirectoryEntry();
                        GetGroupsRekursiv(Computer, LGroups);
                    }

                    // The dictionary key is the shortened group name, so two groups with the same
                    // short name appear once, with the SID found first.
                    return LGroups.Select(X=> new AdGroup{Bezeichnung = X.Key, Sid = X.Value}).ToArray();
                }
            }

        }
        private static void GetGroupsRekursiv(DirectoryEntry Parent, IDictionary<string, string> LGroups)
        {
            foreach (var strGPath in Parent.Properties["memberof"])
            {
                // Drops the first three characters of the distinguished name, the attribute prefix
                // such as "CN=".
                var strGName = ((string)strGPath).Remove(0, 3);

                // A forward slash inside a name is escaped so the LDAP path is not split at it.
                using var group = new DirectoryEntry(@"LDAP://" + ((string)strGPath).Replace(@"/", @"\/"));
                try
                {
                    group.RefreshCache();

                    // Converts the binary objectSid into its string form, which the permission
                    // rows store as GroupSID.
                    var sid = new SecurityIdentifier((byte[])group.Properties["objectSid"].Value, 0).Value;
                    // Cuts the name at the first ",CN" or else ",OU". For example,
                    // "CN=Admins,OU=Groups,DC=x" becomes "Admins,OU=Groups,DC=x" after the prefix
                    // is removed, and then "Admins".
                    if (strGName.Contains(",CN"))
                        strGName = strGName.Remove(strGName.IndexOf(",CN", StringComparison.Ordinal));
                    else if (strGName.Contains(",OU"))
                        strGName = strGName.Remove(strGName.IndexOf(",OU", StringComparison.Ordinal));
                    // Only unseen names are added and recursed into. This stops cycles in nested
                    // group membership and avoids walking the same parent chain twice.
                    if (!LGroups.ContainsKey(strGName))
                    {
                        LGroups.Add(strGName, sid);
                        //Recursively find this group's parent groups
                        GetGroupsRekursiv(group, LGroups);
                    }
                }

                catch (Exception e)
                {
                    // A group that fails to bind is skipped. Its parent groups are then reached
                    // only through other paths.
                    Console.WriteLine(@"Error while binding to path : " + strGPath);
                    Console.WriteLine(e.Message);
                }
            }
        }

        public ActionResult Index()
        {
            ViewData["Title"] = "Priletra.Update - Update Einstellungen";
            using (var context = Context.NewContext())
            {


                var serviceUri = context.Configs
                    .Where(X => X.ConfigKey == data.Models.Config.Configurations.UpdateServerAddress).Select(X => X.ConfigValue).FirstOrDefault();
                ViewData["UpdateServer"] = serviceUri;
                if (serviceUri != null)
                {
                    // A ping happens when there was none yet, or when more than an hour has
                    // passed; for example, a page loaded 30 minutes after the last ping does not
                    // ping again.
                    if (!LastLoad.HasValue || ((DateTime.Now - LastLoad.Value).TotalMilliseconds > MinAutoLoadIntervalMs)){
                    try
                    {
                        // The time is set before the call, so a failing or timed-out call also
                        // waits out the full interval.
                        LastLoad = DateTime.Now;
                        using (var wc = new WebClient())
                        {
                            wc.Headers.Add(HttpRequestHeader.Accept, "application/xml");
                            wc.QueryString.Add("Mode", "3");
                            wc.QueryString.Add("Product[0]", "Priletra.life");
                            wc.QueryString.Add("Version[0]", "17.0.0.0");
                            // The wildcard hosts "*" and "+" in the configured address are
                            // replaced with localhost so the URI is valid. The response is
                            // discarded and any error is swallowed, so page rendering never
                            // depends on the server.
                            wc.UploadString(
                                new Uri(serviceUri.Replace("*", "localhost")
                                    .Replace("+", "localhost") + @"/SendAnswer/"), "");
                        }
                    }
                    catch
                    {
                    }

                }
                }
                

                    // Rows are grouped in memory after ToArray. The lowest ID in each BaseUpdateID
                    // group is kept; rows with BaseUpdateID 0 are left out.
                    var updates = context.Updates
                    .Where(X => X.BaseUpdateID != 0)
                    .Select(X => new
                    {
                        X.ID,
                        X.BaseUpdateID,
                        X.Bezeichnung,
                        X.Version,
                        X.Priorität,
                        X.Product,
                        X.Modus
                    })
                    .ToArray()
                    .GroupBy(X => X.BaseUpdateID)
                    .Select(X => X.OrderBy(Y => Y.ID).First())
                    .ToArray();
                    var UpdateIDs = updates.Select(X => X.ID).ToArray();
                    // Loads download state for just the kept update IDs in one query, rather than
                    // one query per update.
                    var Downloads = context.UpdateCache
                      .Where(X => UpdateIDs.Contains(X.UpdateID))
                      .Select(X=>new {X.UpdateID, X.IsDownloaded}).ToArray();
                    // UpdateId in the view model holds the base ID, not the row ID. IsDownloaded
                    // stays null when the cache has no row for that update.
                    var Updates = updates
                        .Select(X=> new UpdatePermission
                        {
                            UpdateId = X.BaseUpdateID,
                            Bezeichnung = X.Bezeichnung,
                            Version = X.Version,
                            Priorität = X.Priorität,
                            Product = X.Product,
                            Modus = X.Modus,
                            IsDownloaded = Downloads.FirstOrDefault(Y=>Y.UpdateID==X.ID)?.IsDownloaded
                        })
                        .OrderByDescending(Y => Y.VersionOrder)
                        
                        
                        .ToArray(); 
                var BaseUpdateIDs = Updates.Select(X=>X.UpdateId).ToArray();
                // The synthetic first group with an empty SID stands for settings that apply
                // across groups, and the view lists it first.
                var Groups = new[]
                {
                    new AdGroup{Bezeichnung = "Gruppenübergreifend / keine Gruppe", Sid = ""}
                }.Concat(GetGroups()).ToArray();
                var groupSids = Groups.Select(X => X.Sid).ToArray();
                // Keeps rows that are either defaults (null BaseUpdateID) or for a listed base
                // update, and that belong to a listed SID, including the empty one.
                var perms = context.UpdatePermissions
                    .Where(X => (X.BaseUpdateID == null || BaseUpdateIDs.Contains(X.BaseUpdateID.Value))
                                && 
                                X.GroupSID != null && groupSids.Contains(X.GroupSID))
                    .Select(X=> new
                    {
                        X.BaseUpdateID,
                        X.GroupSID,
                        X.Permission
                    })
                    .Distinct()
                    .ToArray();
                // Maps each SID to a default and per-update flags. StdValue comes from the group's
                // default row: when it is non-zero it is the Allowed bit; otherwise it is true for
                // the empty-SID group and null for the others. Per update, a zero permission gives
                // null for Allowed, and Forced is null unless the Forced bit is set, in which case
                // it copies the Allowed bit. For example, Allowed|Forced gives true/true and
                // Forced alone gives false/false. Only the empty-SID group gets an entry for every
                // update, using Std where no row exists.
                var Berechtigungen = Groups.ToDictionary(X => X.Sid, X =>
                    new
                    {
                        StdValue = 
                        perms.Where(Y=>Y.GroupSID == X.Sid && Y.BaseUpdateID==null)
                        .Select(Y=> Y.Permission as PermissionToUpdate?)
                        .FirstOrDefault() is PermissionToUpdate std && std != 0
                        ? (std & PermissionToUpdate.Allowed) > 0 :
                        X.Sid==""?true:null as bool?,
                        Permissions = X.Sid == "" ? 
                        Updates.Select(U => new
                        {
                            BaseUpdateID = U.UpdateId,
                            Permission = perms
                                .Where(Y => Y.GroupSID != null && Y.GroupSID == X.Sid && Y.BaseUpdateID == U.UpdateId)
                                .Select(Y => Y.Permission)
                                .DefaultIfEmpty(PermissionToUpdate.Std).FirstOrDefault() 
                        }).Select(Y=> new
                        {
                            Y.BaseUpdateID,
                            
                            Allowed = 
                            Y.Permission != 0 ? (Y.Permission & PermissionToUpdate.Allowed)>0:null as bool?,
                            Forced =
                            ( Y.Permission & PermissionToUpdate.Forced)>0? 
                                (Y.Permission & PermissionToUpdate.Allowed) > 0 
                                :null as bool?
                        }).Distinct()
                        .ToDictionary(Y => Y.BaseUpdateID.ToString(), Y => 
                        new {Y.Allowed, Y.Forced})
                        :perms.Where(Y=>Y.GroupSID!=null && Y.GroupSID == X.Sid && Y.BaseUpdateID!=null)
                            .Select(Y=>new
                            {
                            Y.BaseUpdateID,
                            
                            Allowed = 
                                Y.Permission != 0 ? (Y.Permission & PermissionToUpdate.Allowed)>0:null as bool?,
                            Forced =
                                ( Y.Permission & PermissionToUpdate.Forced)>0? 
                                (Y.Permission & PermissionToUpdate.Allowed) > 0 
                                :null as bool?
                        }).Distinct()
                        .ToDictionary(Y => Y.BaseUpdateID.ToString(), Y => 
                            new{ Y.Allowed, Y.Forced}),
                    });

                // The permission map is passed as JSON text, keyed by SID and then by base update
                // ID as a string.
                return View(new UpdatePermissions
                {
                    Updates = Updates,
                    Gruppen = Groups,
                    Berechtigungen = System.Web.Helpers.Json.Encode(Berechtigungen)
						
                });
            }
        }
        

        /// <summary>
        /// View model: the Updates and Gruppen arrays, plus Berechtigungen as an encoded JSON
        /// string.
        /// </summary>
        public class UpdatePermissions
        {
            public UpdatePermission[] Updates { get; set; }
            public AdGroup[] Gruppen { get; set; }
            public string Berechtigungen { get; set; }
        }
    }
}
