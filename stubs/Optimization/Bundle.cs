// Stands in for System.Web.Optimization's Bundle, StyleBundle, BundleContext and BundleResponse
// (Microsoft.AspNet.Web.Optimization is not served): a bundle joins its files, without minifying.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Web.Optimization
{
    public class Bundle
    {
        private readonly List<string> VirtualPaths = new List<string>();
        internal string ContentType = "text/javascript";

        public Bundle(string VirtualPath)
        {
            Path = VirtualPath;
        }

        public string Path { get; }

        public Bundle Include(params string[] VirtualPaths)
        {
            this.VirtualPaths.AddRange(VirtualPaths);
            return this;
        }

        public BundleResponse GenerateBundleResponse(BundleContext Context)
        {
            var Files = VirtualPaths.SelectMany(Find).Select(File.ReadAllText);
            return new BundleResponse { Content = string.Join("\n", Files), ContentType = ContentType };
        }

        // "~/Scripts/jquery-{version}.js" -> the existing files under the current folder whose name
        // matches, "{version}" standing for a version number like 3.4.1 and "*" for any characters.
        private static IEnumerable<string> Find(string VirtualPath)
        {
            // Paths resolve against the process's current directory, not the application root that
            // the library maps virtual paths to.
            string FullPath = IO.Path.Combine(Directory.GetCurrentDirectory(), VirtualPath.TrimStart('~', '/'));
            string Folder = IO.Path.GetDirectoryName(FullPath);
            if (!Directory.Exists(Folder))
            {
                return Enumerable.Empty<string>();
            }
            string Pattern = "^" + Regex.Escape(IO.Path.GetFileName(FullPath)).Replace(@"\{version}", @"\d+(\.\d+)*").Replace(@"\*", ".*") + "$";
            return Directory.GetFiles(Folder).Where(F => Regex.IsMatch(IO.Path.GetFileName(F), Pattern)).OrderBy(F => F, StringComparer.Ordinal);
        }
    }

    public class StyleBundle : Bundle
    {
        public StyleBundle(string VirtualPath) : base(VirtualPath)
        {
            ContentType = "text/css";
        }
    }

    public class BundleContext
    {
        /// <summary>
        /// All arguments are discarded here, whereas the library keeps them on the context.
        /// </summary>
        public BundleContext(HttpContextBase Context, BundleCollection Collection, string BundleVirtualPath)
        {
        }
    }

    public class BundleResponse
    {
        public string Content { get; set; }
        public string ContentType { get; set; }
    }
}
