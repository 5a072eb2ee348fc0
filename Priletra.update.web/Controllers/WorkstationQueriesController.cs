/*
 * Shows the query management page. If the UpdateQueries table is empty, it first adds one row per
 * standard query, then projects every stored query into a WorkstationQuery view model.
 */
using Priletra.update.data;
using Priletra.update.data.Models;
using Priletra.update.web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace Priletra.update.web.Controllers
{
  public class WorkstationQueriesController : Controller
  {
    /// <summary>
    /// Keeps only enum members with non-negative values; the sequence is lazy and is evaluated
    /// again on each enumeration.
    /// </summary>
    public static IEnumerable<UpdateQuery.StdQueries> StdQueries = Enum.GetValues(typeof(UpdateQuery.StdQueries)).Cast<UpdateQuery.StdQueries>().Where(X => X >= 0);

    public class WorkstationQueries
    {
      public WorkstationQuery[] Queries { get; set; }
    }

    public ActionResult Index()
    {
      ViewData["Title"] = "Priletra.Update - Abfragen";
      using (var Db = Context.NewContext())
      {
        if (!Db.UpdateQueries.Any())
        {
          foreach (var Standard in StdQueries)
          {
            Db.UpdateQueries.Add(new UpdateQuery(Standard));
          }
          // Saving before the read below lets the database query return the newly seeded rows.
          Db.SaveChanges();
        }

        var Queries = new WorkstationQueries();
        Queries.Queries = Db.UpdateQueries
          .Select(X => new WorkstationQuery
          {
            Id = X.ID,
            Bezeichnung = X.Name,
            Modus = X.Modus,
            Query = X.Query,
            Filter = X.Filter,
            TextFormat = X.TextFormat,
            ToolTipFormat = X.ToolTipFormat
          })
          .ToArray();

        return View(Queries);
      }
    }
  }
}
