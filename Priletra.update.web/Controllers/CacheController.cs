/*
 * Exposes the update cache table over HTTP: it lists all entries, reads one by id, or deletes one.
 * Each action opens its own Context and disposes it before returning. Deletion removes the
 * database row first, then deletes the file named by the entry in a background loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Priletra.update.data;
using Priletra.update.web.Models;
using System.IO;
using Priletra.update.data.Models;

namespace Priletra.update.web.Controllers
{
    public class CacheController : Controller
    {
        [System.Web.Mvc.HttpGet]
        public UpdateCacheEntry[] CacheEntries()
        {
            using (Context Db = Context.NewContext())
            {
                // LastAccess comes from the related Update row. Größe is never set here and stays
                // 0.
                return Db.UpdateCache.Select(X => new UpdateCacheEntry()
                {
                    Id = X.ID,
                    Dateiname = X.Filename,
                    Version = X.Version,
                    LastAccess = X.Update.LastAccess
                }).ToArray();
            }
        }

        [System.Web.Mvc.HttpGet]
        public UpdateCacheEntry CacheEntry(int Id)
        {
            using (Context Db = Context.NewContext())
            {
                // Null when no row has this id.
                return Db.UpdateCache.Where(X=>X.ID==Id).Select(X => new UpdateCacheEntry()
                {
                    Id = X.ID,
                    Dateiname = X.Filename,
                    Version = X.Version,
                    LastAccess = X.Update.LastAccess
                }).FirstOrDefault();
            }
        }

        [System.Web.Mvc.HttpDelete]
        public bool DelCacheEntry(int Id)
        {
            using (Context Db = Context.NewContext())
            {
                UpdateCache Entry = Db.UpdateCache.FirstOrDefault(X => X.ID == Id);
                if (Entry != null)
                {
                    Db.UpdateCache.Remove(Entry);
                    Db.SaveChanges();
                    // Fire-and-forget: File.Delete is retried every 500 ms until a call succeeds,
                    // so a locked file goes once it is released. The request does not wait for
                    // this.
                    _ = System.Threading.Tasks.Task.Run(async () =>
                    {
                        while (true)
                        {
                            try
                            {
                                System.IO.File.Delete(Entry.Filename);
                                break;
                            }
                            catch (Exception)
                            {
                                await System.Threading.Tasks.Task.Delay(500);
                            }
                        }
                    });
                }

                // Returns true even when no entry with this id existed.
                return true;
            }
        }
    }
}
