// Stand-in for OWIN/Katana: replaces Microsoft.Owin.QueryString, IReadableStringCollection, IHeaderDictionary, RequestCookieCollection and ResponseCookieCollection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Owin
{
    public struct QueryString
    {
        internal QueryString(string Value)
        {
            this.Value = Value;
        }

        public string Value { get; }

        public bool HasValue => !string.IsNullOrWhiteSpace(Value);
    }

    /// <summary>
    /// Only enumeration is offered here; Katana's interface also has an indexer, Get and GetValues.
    /// </summary>
    public interface IReadableStringCollection : IEnumerable<KeyValuePair<string, string[]>>
    {
    }

    public interface IHeaderDictionary : IEnumerable<KeyValuePair<string, string[]>>
    {
        string this[string Key] { get; }

        void Append(string Key, string Value);
    }

    internal class StringValues : Dictionary<string, string[]>, IHeaderDictionary, IReadableStringCollection
    {
        internal StringValues()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        string IHeaderDictionary.this[string Key] => TryGetValue(Key, out var Values) ? string.Join(",", Values) : null;

        public void Append(string Key, string Value)
        {
            this[Key] = TryGetValue(Key, out var Values) ? Values.Concat(new[] { Value }).ToArray() : new[] { Value };
        }

        internal static StringValues ParseQuery(string Query)
        {
            var Parsed = new StringValues();
            foreach (var Pair in (Query ?? string.Empty).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var Parts = Pair.Split(new[] { '=' }, 2);
                Parsed.Append(Decode(Parts[0]), Parts.Length > 1 ? Decode(Parts[1]) : string.Empty);
            }

            return Parsed;
        }

        private static string Decode(string Text)
        {
            return Uri.UnescapeDataString(Text.Replace('+', ' '));
        }
    }

    /// <summary>
    /// Only enumeration is offered here, without Katana's lookup of a cookie by name.
    /// </summary>
    public class RequestCookieCollection : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly IList<KeyValuePair<string, string>> Cookies;

        internal RequestCookieCollection(IList<KeyValuePair<string, string>> Cookies)
        {
            this.Cookies = Cookies;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return Cookies.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ResponseCookieCollection
    {
        private readonly IHeaderDictionary Headers;

        internal ResponseCookieCollection(IHeaderDictionary Headers)
        {
            this.Headers = Headers;
        }

        public void Append(string Key, string Value)
        {
            Headers.Append("Set-Cookie", Uri.EscapeDataString(Key) + "=" + Uri.EscapeDataString(Value ?? string.Empty) + "; path=/");
        }
    }
}
