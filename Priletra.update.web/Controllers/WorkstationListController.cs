/*
 * Builds the client overview page. It reads the stored update queries into a column list and adds
 * fixed entries to it. It then loads every workstation with its info rows and hands that list to
 * the view, both as the model and through ViewData. The database context is open only while the
 * action runs.
 */
using Priletra.update.data;
using Priletra.update.web.Models;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace Priletra.update.web.Controllers
{
  public class WorkstationListController : Controller
  {
    public class WorkstationList
    {
      public Workstation[] Workstations { get; set; }
    }

    /// <summary>
    /// One table column; in Index, a negative Id marks a column added in code rather than loaded
    /// from UpdateQueries.
    /// </summary>
    public class Column
    {
      public int Id { get; set; }
      public string Name { get; set; }
      public string Query { get; set; }
    }

    public class TableData
    {
      public Column[] Columns { get; set; }
      public bool HasData { get; set; }
      public string Data { get; set; }
    }

    public class CellData
    {
      public int? Id { get; set; }
      public DataItem[] Infos { get; set; }
    }

    public class DataItem
    {
      public int? Id { get; set; }
      public string Text { get; set; }
      public string ToolTip { get; set; }
    }

    public ActionResult Index()
    {
      ViewData["Title"] = "Priletra.Update - Clients";
      using (var Db = Context.NewContext())
      {
        var Queries = Db.UpdateQueries;

        var Cols = Queries
          .Select(Q => new { Q.ID, Q.Name, Q.Query })
          .ToArray()
          .Select(D => new Column { Id = D.ID, Name = D.Name, Query = D.Query })
          .ToList();
        // A leading Computer column with query "1" is inserted only when no stored query has that
        // exact text, so it never appears twice.
        if (Cols.All(C => C.Query != "1"))
        {
          Cols.Insert(
            0,
            new Column
            {
              Id = -1,
              Name = "Computer",
              Query = "1"
            });
        }

        // Two columns with empty query text follow the stored ones: the version column (Id -3)
        // first, then the last-check column (Id -2).
        Cols.Add(
          new Column
          {
            Id = -3,
            Name = "Priletra.life - Version",
            Query = ""
          });
        Cols.Add(
          new Column
          {
            Id = -2,
            Name = "Letzte Prüfung",
            Query = ""
          });

        var List = new WorkstationList();

        // As with the columns, the projection is fetched before mapping, so the Workstation and
        // WorkstationInfo objects are built in memory.
        List.Workstations = Db
          .Workstations
          .Select(X => new { X.ID, X.SID, X.Name, Infos = X.Infos.Select(I => new { I.Name, I.Text, I.ToolTip }) })
          .ToArray()
          .Select(X => new Workstation
          {
            Id = X.ID,
            Sid = X.SID,
            Bezeichnung = X.Name,
            Infos = X.Infos
              .Select(Y => new WorkstationInfo
              {
                Bezeichnung = Y.Name,
                Text = Y.Text,
                ToolTip = Y.ToolTip
              })
              .ToArray()
          })
          .ToArray();

        ViewData["Workstations"] = List;

        return View(List);
      }
    }
  }
}
