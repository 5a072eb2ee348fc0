/*
 * Serves workstation records over HTTP: listing all of them, fetching one by ID, and deleting one
 * together with its info rows. Each action opens its own context, and both reads share one helper
 * that filters workstations and maps them to web models.
 */
using Priletra.update.data;
using Priletra.update.web.Models;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;

namespace Priletra.update.web.Controllers
{
  public class WorkstationController : Controller
  {
    [HttpGet]
    public Workstation[] Workstations()
    {
      using (var Db = Context.NewContext())
      {
        return GetWorkstations(null, Db).ToArray();
      }
    }

    [HttpGet]
    public Workstation Workstation(int Id)
    {
      using (var Db = Context.NewContext())
      {
        return GetWorkstations(Id, Db).FirstOrDefault();
      }
    }

    /// <summary>
    /// A null Id skips the filter and yields every workstation, while a value yields at most the
    /// matching one.
    /// </summary>
    private IEnumerable<Workstation> GetWorkstations(int? Id, Context Db)
    {
      // ToArray runs the query while the context is still open, so the later mapping to
      // Workstation and WorkstationInfo works on fetched rows in memory.
      return Db
        .Workstations
        .Where(X => !Id.HasValue || X.ID == Id)
        .Select(X => new { X.ID, X.SID, X.Name, Infos = X.Infos.Select(W => new { W.Name, W.Text, W.ToolTip }) })
        .ToArray()
        .Select(X => new Workstation
        {
          Id = X.ID,
          Sid = X.SID,
          Bezeichnung = X.Name,
          Infos = X
            .Infos
            .Select(W => new WorkstationInfo
            {
              Bezeichnung = W.Name,
              Text = W.Text,
              ToolTip = W.ToolTip
            })
            .ToArray()
        });
    }

    [HttpDelete]
    public bool DelWorkstation(int Id)
    {
      using (var Db = Context.NewContext())
      {
        var Arbeitsplatz = Db
          .Workstations
          .FirstOrDefault(X => X.ID == Id);
        if (Arbeitsplatz != null)
        {
          // The workstation's info rows are removed in the same save as the workstation itself.
          var Infos = Db
            .WorkstationInfos
            .Where(X => X.WorkstationID == Id)
            .ToArray();
          Db.WorkstationInfos.RemoveRange(Infos);
          Db.Workstations.Remove(Arbeitsplatz);
          Db.SaveChanges();
        }
        // Returns true whether or not a workstation with this ID existed.
        return true;
      }
    }
  }
}
