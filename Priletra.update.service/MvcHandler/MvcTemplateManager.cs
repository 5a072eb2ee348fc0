/*
 * Resolves RazorEngine template names to source text read from disk relative to the working
 * directory, and caches each result in the inherited dictionary. Ordinary views get the text of
 * the root or area _ViewStart.cshtml prepended to their own source. Shared views and display
 * templates are loaded on their own. The _ViewStart texts are read once and kept in static fields
 * shared by every manager.
 */
using System.Collections.Generic;
using System.IO;
using RazorEngine.Templating;

namespace Priletra.update.service.MvcHandler {
    public class MvcTemplateManager : Dictionary<ITemplateKey, ITemplateSource>, ITemplateManager {
        private static readonly Dictionary<string, string> ViewAreaStart = new Dictionary<string, string>();
        private static string _ViewStart;

        public void AddDynamic(ITemplateKey Key, ITemplateSource Source) {
            this.Add(Key, Source);
        }

        public ITemplateSource Resolve(ITemplateKey Key) {
            if (base.ContainsKey(Key) == false) {
                // "~/Views/Home/Index.cshtml" becomes "./Views/Home/Index.cshtml"; the first
                // matching branch below decides how it is loaded.
                string Name = Key.Name.Replace("~", ".");


                if (Name.Contains("/DisplayTemplates/")) {
                    var Source = new LoadedTemplateSource(File.ReadAllText(Name));
                    // The key is checked again under the lock because another thread may have
                    // added it since the first check; the first source added is kept.
                    lock (this) {
                        if (!ContainsKey(Key)) Add(Key, Source);
                    }
                }
                else if (Name.StartsWith("./Areas")) {
                    // For "./Areas/Admin/Views/Shared/x.cshtml" the split gives ".", "Areas",
                    // "Admin", "Views", "Shared", so Parts[4] is the folder under Views and
                    // Parts[2] the area. A path with fewer than five segments throws here.
                    var Parts = Name.Split('/');

                    if (Parts[4] == "Shared") {
                        var Source = new LoadedTemplateSource(File.ReadAllText(Name));
                        lock (this) {
                            if (!ContainsKey(Key)) Add(Key, Source);
                        }
                    }
                    else {
                        // The lower-cased name serves both as the cache key and in the _ViewStart
                        // path, so area names that differ only in case share one entry.
                        string AreaName = Parts[2].ToLower();

                        lock (ViewAreaStart) {
                            if (!ViewAreaStart.ContainsKey(AreaName)) {
                                ViewAreaStart.Add(AreaName, File.ReadAllText($"./Areas/{AreaName}/Views/_ViewStart.cshtml"));
                            }

                            var Source = new LoadedTemplateSource(ViewAreaStart[AreaName] + File.ReadAllText(Name));
                            lock (this) {
                                if (!ContainsKey(Key)) Add(Key, Source);
                            }
                        }
                    }
                }
                else if (Name.StartsWith("./Views/Shared")) {
                    var Source = new LoadedTemplateSource(File.ReadAllText(Name));
                    lock (this) {
                        if (!ContainsKey(Key)) Add(Key, Source);
                    }
                }
                else {
                    // The text is read on first use and reused on later calls.
                    if (_ViewStart == null) {
                        _ViewStart = File.ReadAllText("./Views/_ViewStart.cshtml");
                    }
                    var Source = new LoadedTemplateSource(_ViewStart + File.ReadAllText(Name));
                    lock (this) {
                        if (!ContainsKey(Key)) Add(Key, Source);
                    }
                }
            }
            // Every branch above has added the key, so this lookup returns the cached source.
            return base[Key];
        }

        /// <summary>
        /// Keys carry only the name, the resolve type and the context key.
        /// </summary>
        public ITemplateKey GetKey(string Name, ResolveType ResolveType, ITemplateKey Context) {
            return new NameOnlyTemplateKey(Name, ResolveType, Context);
        }
    }
}
