/*
 * Maps MVC virtual paths onto the process's working directory. ToLocal turns "~/Views/x.cshtml"
 * into "./Views/x.cshtml", and the lookups then go through System.IO. GetFile and GetDirectory
 * return null for missing paths. The nested file and directory types use ToLocal and ToRelative,
 * so listed children carry paths in the same dot-free form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using Microsoft.Owin;

namespace Priletra.update.service.MvcHandler {
    internal class MvcPathProvider : VirtualPathProvider {
        internal static string ToLocal(string Path) {
            return "." + Path.Replace("~", "");
        }

        /// <summary>
        /// Strips one leading dot, so "./Views" becomes "/Views"; a path without a leading dot is
        /// returned unchanged.
        /// </summary>
        internal static string ToRelative(string Path) {
            return Path.StartsWith(".") ? Path.Substring(1) : Path;
        }

        public override bool FileExists(string VirtualPath) {
            return File.Exists(ToLocal(VirtualPath));
        }

        public override bool DirectoryExists(string VirtualDir) {
            return Directory.Exists(ToLocal(VirtualDir));
        }

        public override VirtualDirectory GetDirectory(string VirtualDir) {
            if (DirectoryExists(VirtualDir)) {
                return new MvcPathDir(VirtualDir);
            }
            return null;
        }

        public override VirtualFile GetFile(string VirtualPath) {
            if (FileExists(VirtualPath)) {
                return new MvcPathFile(VirtualPath);
            }
            return null;
        }

        /// <summary>
        /// Returns null only when the list itself is null. Non-string entries are skipped, and each
        /// path becomes absolute: ToLocal gives "./Views/a.cshtml", Substring(2) drops "./", and
        /// the rest is joined to the application root.
        /// </summary>
        public override CacheDependency GetCacheDependency(string VirtualPath, IEnumerable VirtualPathDependencies, DateTime UtcStart) {
            if (VirtualPathDependencies == null)
                return null;
            return new CacheDependency(VirtualPathDependencies.OfType<string>().Select(X => Path.Combine(HttpRuntime.AppDomainAppPath, ToLocal(X).Substring(2))).ToArray(), UtcStart);
        }

        private class MvcPathFile : VirtualFile {
            public MvcPathFile(string VirtualPath) : base(VirtualPath) { }
            /// <summary>
            /// The file opens read-only with shared read access, so several readers can hold it at
            /// once.
            /// </summary>
            public override Stream Open() {
                return new FileStream(ToLocal(this.VirtualPath), FileMode.Open, FileAccess.Read, FileShare.Read);
            }
        }

        private class MvcPathDir : VirtualDirectory {
            public MvcPathDir(string VirtualPath) : base(VirtualPath) { }
            public override IEnumerable Directories => Directory.GetDirectories(ToLocal(this.VirtualPath)).Select(X => new MvcPathDir(ToRelative(X)));
            public override IEnumerable Files => Directory.EnumerateFiles(ToLocal(this.VirtualPath)).Select(X => new MvcPathFile(ToRelative(X)));
            /// <summary>
            /// Subdirectories are listed first, then files.
            /// </summary>
            public override IEnumerable Children => Directories.OfType<VirtualFileBase>().Concat(Files.OfType<VirtualFileBase>());
        }
    }
}
