/*
 * Builds the cache page from update cache rows marked as downloaded. Rows whose file still exists
 * are listed with a path relative to the cache folder and the file size. Rows whose file is gone
 * are removed from the database before the page is rendered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Priletra.update.data;
using Priletra.update.web.Models;

namespace Priletra.update.web.Controllers
{
    public class UpdateCacheController : Controller
    {

        public class UpdateCacheList
        {
            public UpdateCacheEntry[] Updates { get; set; }
        }

        // GET: UpdateCache
        public ActionResult Index()
        {
            ViewData["Title"] = "Priletra.Update - Cache";

            using (var ctx = Context.NewContext())
            {
                // Falls back to the folder under application data only when no CachePfad row
                // exists.
                var cachePath = ctx.Configs.Where(X => X.ConfigKey == data.Models.Config.Configurations.CachePfad).Select(X => X.ConfigValue)
                    .DefaultIfEmpty(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Seltania GmbH\\Priletra.update"))
                    .FirstOrDefault();
                var dirSep = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
                var updates = new List<UpdateCacheEntry>();
                // Include loads the related Update for LastAccess, and ToArray materialises the
                // rows so they can be removed inside the loop.
                foreach (var update in ctx.UpdateCache.Include("Update").Where(X => X.IsDownloaded).ToArray())
                {
                    if (!System.IO.File.Exists(update.Filename))
                    {
                        // Marks the row for deletion; the delete happens at SaveChanges after the
                        // loop.
                        ctx.UpdateCache.Remove(update);
                        update.IsDownloaded = false;
                    }
                    else
                    {
                        updates.Add(new UpdateCacheEntry()
                        {
                            Id = update.ID,
                            LastAccess = update.Update.LastAccess,
                            Version = update.Version,
                            Dateiname = cachePath != null && update.Filename.StartsWith(cachePath) ? update.Filename.Substring(cachePath.Length).TrimStart(dirSep) : update.Filename,
                            Größe = new System.IO.FileInfo(update.Filename).Length,
                        });
                    }
                }
                // Commits the removals of rows whose file was missing.
                ctx.SaveChanges();
                ViewData["CachePfad"] = cachePath;
                return View(new UpdateCacheList() { Updates = updates.ToArray() });
            }
        }
    }
}
