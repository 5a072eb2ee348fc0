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
                var cachePath = ctx.Configs.Where(X => X.ConfigKey == data.Models.Config.Configurations.CachePfad).Select(X => X.ConfigValue)
                    .DefaultIfEmpty(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Seltania GmbH\\Priletra.update"))
                    .FirstOrDefault();
                var dirSep = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
                var updates = new List<UpdateCacheEntry>();
                foreach (var upate in ctx.UpdateCache.Include("Update").Where(X => X.IsDownloaded).ToArray())
                {
                    if (!System.IO.File.Exists(upate.Filename))
                    {
                        ctx.UpdateCache.Remove(upate);
                        upate.IsDownloaded = false;
                    }
                    else
                    {
                        updates.Add(new UpdateCacheEntry()
                        {
                            Id = upate.ID,
                            LastAccess = upate.Update.LastAccess,
                            Version = upate.Version,
                            Dateiname = cachePath != null && upate.Filename.StartsWith(cachePath) ? upate.Filename.Substring(cachePath.Length).TrimStart(dirSep) : upate.Filename,
                            Größe = new System.IO.FileInfo(upate.Filename).Length,
                        });
                    }
                }
                ctx.SaveChanges();
                ViewData["CachePfad"] = cachePath;
                return View(new UpdateCacheList() { Updates = updates.ToArray() });
            }
        }
    }
}
