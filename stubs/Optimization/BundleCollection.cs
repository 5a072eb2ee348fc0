// Stands in for System.Web.Optimization's BundleCollection and BundleTable.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.Web.Optimization
{
    public class BundleCollection : IEnumerable<Bundle>
    {
        private readonly List<Bundle> Bundles = new List<Bundle>();

        public void Add(Bundle Bundle)
        {
            Bundles.Add(Bundle);
        }

        public void Clear()
        {
            Bundles.Clear();
        }

        public Bundle GetBundleFor(string VirtualPath)
        {
            return Bundles.FirstOrDefault(B => string.Equals(B.Path, VirtualPath, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<Bundle> GetEnumerator()
        {
            return Bundles.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();
    }
}
