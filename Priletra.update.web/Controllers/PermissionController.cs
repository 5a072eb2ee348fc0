/*
 * Edits the UpdatePermissions table. Each row pairs a group SID with either no update (a null
 * BaseUpdateID means the group-wide default) or one update. The row with a null BaseUpdateID and
 * an empty GroupSID is the global default, and Allowed is assumed when it is missing. Each action
 * loads the matching row, or creates it, moves it to the next state of a fixed cycle, saves it,
 * and reports true (allowed), false (denied) or null (Std, follows the inherited setting).
 */
using System.DirectoryServices;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Priletra.update.data;
using Priletra.update.data.Models;
using Priletra.update.web.Models;
using static Priletra.update.data.Models.UpdatePermission;
using UpdatePermission = Priletra.update.data.Models.UpdatePermission;
using System.Data.Entity;

namespace Priletra.update.web.Controllers
{   
    public class PermissionController : Controller
    {
        /// <summary>
        /// Passt die Standardberechtigungen an.
        /// Wenn True -> Zeige Update
        /// Wenn False -> Verstecke Update
        /// Wenn null -> NOP
        /// </summary>
        /// <param name="Sid">Sid der Gruppe die neue Standardberechtigungen bekommt</param>
        /// <returns></returns>
        [HttpPut]
        public bool? StdPermission(string Sid)
        {
            using (Context Db = Context.NewContext())
            {
                // Global default: the row with no update and an empty SID, or Allowed when no such
                // row exists.
                PermissionToUpdate Rights = Db.UpdatePermissions
                                         .Where(X => X.BaseUpdateID == null && X.GroupSID == "")
                                         .Select(X => X.Permission)
                                         .DefaultIfEmpty(PermissionToUpdate.Allowed)
                                         .FirstOrDefault();

                // With D as the global default and O as its opposite, a group cycles: missing → O,
                // O → D, D → Std, Std → O. Example with default Allowed: Denied, then Allowed,
                // then Std, then Denied again.
                UpdatePermission Permission = Db.UpdatePermissions.FirstOrDefault(X => X.BaseUpdateID == null && X.GroupSID == Sid);
                if(Permission==null)
                {
                    Permission = new UpdatePermission()
                    {
                        GroupSID = Sid,
                        BaseUpdateID = null,
                        Permission = Rights == PermissionToUpdate.Allowed ? PermissionToUpdate.Denied : PermissionToUpdate.Allowed
                    };
                    Db.UpdatePermissions.Add(Permission);
                }
                else if(Sid==string.Empty)
                {
                    // An empty Sid is the global row itself. It flips to the opposite of its
                    // current value, so it never becomes Std.
                    Permission.Permission = Rights == PermissionToUpdate.Allowed ? PermissionToUpdate.Denied : PermissionToUpdate.Allowed;
                }
                else if(Permission.Permission==Rights)
                {
                    Permission.Permission = PermissionToUpdate.Std;
                }
                else if(Permission.Permission == PermissionToUpdate.Std)
                {
                    Permission.Permission = Rights == PermissionToUpdate.Allowed ? PermissionToUpdate.Denied : PermissionToUpdate.Allowed;
                }
                else
                {
                    Permission.Permission = Rights;
                }

                Db.SaveChanges();

                return Permission.Permission == PermissionToUpdate.Std 
                         ? (bool?)null 
                         : Permission.Permission == PermissionToUpdate.Allowed;
            }            
        }

        /// <summary>
        /// Gibt die aktuellen Berechtigungen eines Updates zurück.
        /// Wenn True -> Zeige Update
        /// Wenn False -> Verstecke Update
        /// Wenn null -> NOP
        /// </summary>
        /// <param name="Id">Update ID</param>
        /// <param name="Sid">Gruppen Sid</param>
        /// <returns></returns>
        [HttpPut]
        public bool? SetPermission(int Id, string Sid)
        {
            // Baseline visibility for this group before any per-update row applies. It is the
            // group's own non-Std default if there is one, else the global default for a named
            // group, else true.
            bool Show = true;            
            
            using (Context Db = Context.NewContext())
            {
                UpdatePermission Allgemein = Db.UpdatePermissions.FirstOrDefault(X => X.BaseUpdateID == null && X.GroupSID == Sid);
                if (Allgemein != null && Allgemein.Permission != PermissionToUpdate.Std)
                {
                    Show = Allgemein.Permission == PermissionToUpdate.Allowed;
                }
                else if (!string.IsNullOrWhiteSpace(Sid))
                {
                    Show = Db.UpdatePermissions
                                .Where(X => X.BaseUpdateID == null && X.GroupSID == "")
                                .Select(X => X.Permission)
                                .DefaultIfEmpty(PermissionToUpdate.Allowed)
                                .FirstOrDefault() == PermissionToUpdate.Allowed;
                }

                // A blank Sid selects the all-groups row for this update, stored with a null or
                // empty GroupSID.
                UpdatePermission Permission = string.IsNullOrWhiteSpace(Sid)
                        ? Db.UpdatePermissions.FirstOrDefault(X => X.BaseUpdateID == Id && (X.GroupSID == null || X.GroupSID == ""))
                        : Db.UpdatePermissions.FirstOrDefault(X => X.BaseUpdateID == Id && X.GroupSID == Sid);

                if (Permission != null)
                {
                    // Forced rows are left unchanged here; ToggleForce is what changes them.
                    if ((Permission.Permission & PermissionToUpdate.Forced) == 0)
                    {
                        // A three-state cycle. With Show true it runs Std → Denied → Allowed →
                        // Std. With Show false it runs Std → Allowed → Denied → Std.
                        if (Permission.Permission == PermissionToUpdate.Std)
                        {
                            Permission.Permission = Show ? PermissionToUpdate.Denied : PermissionToUpdate.Allowed;
                        }
                        else if (Permission.Permission == PermissionToUpdate.Allowed)
                        {
                            Permission.Permission = Show ? PermissionToUpdate.Std : PermissionToUpdate.Denied;
                        }
                        else
                        {
                            Permission.Permission = Show ? PermissionToUpdate.Allowed : PermissionToUpdate.Std;
                        }
                    }
                }
                else
                {
                    // A new row starts on the value opposite the baseline, the same as the step
                    // from Std.
                    Permission = new UpdatePermission()
                    {
                        GroupSID = Sid,
                        BaseUpdateID = Id,
                        Permission = Show ? PermissionToUpdate.Denied :  PermissionToUpdate.Allowed
                    };
                    Db.UpdatePermissions.Add(Permission);
                }

                Db.SaveChanges();

                // Non-Std rows, forced ones included, are reported by their Allowed bit.
                return Permission.Permission == PermissionToUpdate.Std 
                            ? (bool?)null 
                            :(Permission.Permission&PermissionToUpdate.Allowed) > 0;
            }
        }

        /// <summary>
        /// Schaltet die Zwangsinstallation für ein Update an/aus.
        /// </summary>
        /// <param name="Id">Update ID</param>
        /// <param name="Sid">Gruppen Sid</param>
        /// <returns>Gibt true/false/null (aufgehoben) zurück als neuen Stand</returns>
        [HttpPost]
        public bool? ToggleForce(int Id, string Sid)
        {            
            using (Context Db = Context.NewContext())
            {
                UpdatePermission Permission = string.IsNullOrWhiteSpace(Sid)
                        ? Db.UpdatePermissions.FirstOrDefault(X => X.BaseUpdateID == Id && (X.GroupSID == null || X.GroupSID == ""))
                        : Db.UpdatePermissions.FirstOrDefault(X => X.BaseUpdateID == Id && X.GroupSID == Sid);

                // For a named group the cycle is: any unforced state → Forced+Allowed →
                // Forced+Denied → Std. For the all-groups row (blank Sid) the Forced+Denied step
                // is skipped, so Forced+Allowed goes straight to Std.
                if (Permission != null)
                {
                    if ((Permission.Permission & PermissionToUpdate.Forced) == 0)
                    {
                        Permission.Permission = PermissionToUpdate.Forced | PermissionToUpdate.Allowed;
                    }
                    else if ((Permission.Permission & PermissionToUpdate.Denied) == 0
                                && !string.IsNullOrWhiteSpace(Sid))
                    {
                        Permission.Permission = PermissionToUpdate.Forced | PermissionToUpdate.Denied;
                    }
                    else
                    {
                        Permission.Permission = PermissionToUpdate.Std;
                    }
                }
                else
                {
                    // A missing row starts forced to install.
                    Permission = new UpdatePermission()
                    {
                        GroupSID = Sid,
                        BaseUpdateID = Id,
                        Permission = PermissionToUpdate.Forced | PermissionToUpdate.Allowed
                    };
                    Db.UpdatePermissions.Add(Permission);
                }

                Db.SaveChanges();

                // Named groups get null once the force is lifted. For a blank Sid the result is
                // always the Allowed bit test, even after a reset to Std.
                return (Permission.Permission & PermissionToUpdate.Forced) == 0 && !string.IsNullOrWhiteSpace(Sid)
                            ? (bool?)null
                            : (Permission.Permission & PermissionToUpdate.Allowed) > 0;
            }
        }
    }
}
