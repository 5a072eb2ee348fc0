/*
 * Manages stored workstation queries: it lists them, reads one by id, deletes one together with
 * its WorkstationInfo rows, and creates new ones from a posted WorkstationQuery. Each action uses
 * its own Context. Creation takes one of two paths. A standard query's text is the number of a
 * StdQueries value, and its Filter and format strings are read back from the new entity. A custom
 * query is stored field by field as sent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using Priletra.update.data;
using Priletra.update.data.Models;
using Priletra.update.web.Models;
using static Priletra.update.data.Models.UpdateQuery;
using System.Data.Entity;

namespace Priletra.update.web.Controllers
{
    public class QueryController : Controller
    {
        [System.Web.Http.HttpGet]
        public WorkstationQuery[] Queries()
        {
            using (Context Db = Context.NewContext())
            {                
                return Db.UpdateQueries.Select(X => new WorkstationQuery
                {
                    Id = X.ID,
                    Bezeichnung = X.Name,
                    Query = X.Query,
                    Filter = X.Filter,
                    Modus = X.Modus,
                    TextFormat = X.TextFormat,
                    ToolTipFormat = X.ToolTipFormat
                }).ToArray();
            }
        }

        [System.Web.Http.HttpGet]
        public WorkstationQuery Query(int Id)
        {
            using (Context Db = Context.NewContext())
            {
                // Null when no query has this id.
                return Db.UpdateQueries.Where(X=>X.ID == Id).Select(X => new WorkstationQuery
                {
                    Id = X.ID,
                    Bezeichnung = X.Name,
                    Query = X.Query,
                    Filter = X.Filter,
                    Modus = X.Modus,
                    TextFormat = X.TextFormat,
                    ToolTipFormat = X.ToolTipFormat
                }).FirstOrDefault();
            }
        }

        /// <summary>
        /// Entfernt eine Abfrage und alle zugehörigen Sichten
        /// </summary>
        /// <param name="Id">ID einer Abfrage</param>
        [System.Web.Http.HttpDelete]
        public bool DelQuery(int Id)
        {
            using (Context Db = Context.NewContext())
            {
                UpdateQuery Entry = Db.UpdateQueries.FirstOrDefault(X => X.ID == Id);
                if(Entry!=null)
                {
                    // Dependent WorkstationInfo rows are removed along with the query in the same
                    // SaveChanges, so no info row is left pointing at the deleted query.
                    foreach (Priletra.update.data.Models.WorkstationInfo EntryInfo in Db.WorkstationInfos.Where(X=>X.UpdateQueryID == Id).ToArray())
                    {
                        Db.WorkstationInfos.Remove(EntryInfo);
                    }
                    Db.UpdateQueries.Remove(Entry);
                    Db.SaveChanges();
                }
                // Returns true even when the id does not exist.
                return true;
            }
        }

        [System.Web.Http.HttpPost]
        public WorkstationQuery Query(
            [FromBody] WorkstationQuery NewQuery
        )
        {
            using (Context Db = Context.NewContext())
            {
                if(NewQuery.Modus == QueryModus.StdQuery)
                {
                    // Query must hold an integer for the StdQueries cast. int.Parse throws a
                    // FormatException on other text, for example "abc".
                    UpdateQuery Entry = new UpdateQuery((StdQueries)int.Parse(NewQuery.Query)) { Name = NewQuery.Bezeichnung };
                    Db.UpdateQueries.Add(Entry);
                    Db.SaveChanges();                    
                    // The ID is only known after SaveChanges. The entity's Filter and format
                    // strings are copied back and replace whatever the request sent.
                    NewQuery.Id = Entry.ID;
                    NewQuery.Filter = Entry.Filter;
                    NewQuery.TextFormat = Entry.TextFormat;
                    NewQuery.ToolTipFormat = Entry.ToolTipFormat;
                }
                else
                {
                    // Custom query: all client fields are stored as sent.
                    UpdateQuery Entry = new UpdateQuery()
                    {
                        Name = NewQuery.Bezeichnung,
                        Modus = NewQuery.Modus,
                        Query = NewQuery.Query,
                        Filter = NewQuery.Filter,
                        TextFormat = NewQuery.TextFormat,
                        ToolTipFormat = NewQuery.ToolTipFormat
                    };
                    Db.UpdateQueries.Add(Entry);
                    Db.SaveChanges();
                    NewQuery.Id = Entry.ID;
                }

                // Returns the posted object, updated with the new Id.
                return NewQuery;
            }
        }
    }
}
