// Stand-in for System.DirectoryServices (DirectoryEntry, DirectorySearcher) over the stand-in directory (DirectoryData).
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.DirectoryServices
{
    public class DirectoryEntry : IDisposable
    {
        private readonly string BindPath;
        private DirectoryObject Bound;

        public DirectoryEntry(string Path)
        {
            BindPath = Path;
        }

        internal DirectoryEntry(DirectoryObject Entry)
        {
            Bound = Entry;
        }

        public PropertyCollection Properties => new(Bind());

        public void RefreshCache()
        {
            Bind();
        }

        public void Dispose()
        {
        }

        internal DirectoryObject Bind()
        {
            if (Bound == null)
            {
                var Data = DirectoryData.Load();
                var Target = BindPath.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase) ? BindPath.Substring(7) : BindPath;
                if (Target.StartsWith("<SID=", StringComparison.OrdinalIgnoreCase) && Target.EndsWith(">"))
                {
                    Bound = Data.FindBySid(Target.Substring(5, Target.Length - 6));
                }
                else if (Target.Contains("="))
                {
                    Bound = Data.FindByDn(Target.Replace("\\/", "/"));
                }
                else
                {
                    Bound = Data.Domain;
                }

                if (Bound == null)
                {
                    throw new COMException("There is no such object on the server.", unchecked((int)0x80072030));
                }
            }

            return Bound;
        }
    }

    public class PropertyCollection
    {
        private readonly DirectoryObject Entry;

        internal PropertyCollection(DirectoryObject Entry)
        {
            this.Entry = Entry;
        }

        public PropertyValueCollection this[string PropertyName] => new(Entry.GetValues(PropertyName));
    }

    public class PropertyValueCollection : IEnumerable
    {
        private readonly object[] Values;

        internal PropertyValueCollection(object[] Values)
        {
            this.Values = Values;
        }

        /// <summary>
        /// Unlike PropertyValueCollection.Value, which gives an object[] when the property has
        /// several values, this gives only the first value, or null when there is none.
        /// </summary>
        public object Value => Values.FirstOrDefault();

        public IEnumerator GetEnumerator()
        {
            return Values.GetEnumerator();
        }
    }

    public class DirectorySearcher : IDisposable
    {
        private readonly DirectoryEntry SearchRoot;

        public DirectorySearcher(DirectoryEntry SearchRoot)
        {
            this.SearchRoot = SearchRoot;
        }

        public string Filter { get; set; }

        public StringCollection PropertiesToLoad { get; } = new();

        public TimeSpan ClientTimeout { get; set; } = TimeSpan.FromSeconds(-1);

        public TimeSpan ServerTimeLimit { get; set; } = TimeSpan.FromSeconds(-1);

        // Filters: one "(attribute=value)" term or "(&(...)(...))" of them, compared case-insensitively.
        public SearchResultCollection FindAll()
        {
            SearchRoot.Bind();
            // Unlike DirectorySearcher, this search reads only parenthesized equality terms, all
            // of which must match; "|", "!", ">=" and "*" wildcards have no special meaning. It
            // scans every stored object instead of the subtree under SearchRoot, whose bind only
            // checks that the root exists. PropertiesToLoad and both time limits are ignored.
            var Terms = Regex.Matches(Filter, @"\(([\w-]+)=([^()]*)\)").Cast<Match>().ToList();
            return new SearchResultCollection(DirectoryData.Load().Objects
                .Where(Entry => Terms.All(Term => Entry.GetValues(Term.Groups[1].Value).OfType<string>()
                    .Contains(Term.Groups[2].Value, StringComparer.OrdinalIgnoreCase)))
                .Select(Entry => new SearchResult(Entry))
                .ToList());
        }

        public void Dispose()
        {
        }
    }

    public class SearchResult
    {
        private readonly DirectoryObject Entry;

        internal SearchResult(DirectoryObject Entry)
        {
            this.Entry = Entry;
        }

        public DirectoryEntry GetDirectoryEntry()
        {
            return new DirectoryEntry(Entry);
        }
    }

    public class SearchResultCollection : IEnumerable, IDisposable
    {
        private readonly List<SearchResult> Results;

        internal SearchResultCollection(List<SearchResult> Results)
        {
            this.Results = Results;
        }

        public IEnumerator GetEnumerator()
        {
            return Results.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }
}
