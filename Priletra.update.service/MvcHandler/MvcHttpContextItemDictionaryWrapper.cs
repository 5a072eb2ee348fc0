/*
 * Exposes the OWIN environment dictionary as the non-generic IDictionary that
 * HttpContextBase.Items expects. Only string keys reach the environment: reads with other keys
 * return null or false, and writes, adds and removes with them are silently ignored. Enumeration
 * through IDictionary goes via DictEnum, which unpacks the environment's key/value pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Owin;

namespace Priletra.update.service.MvcHandler {
    internal class MvcHttpContextItemDictionaryWrapper : IDictionary {
        private readonly IOwinContext _Context;

        public MvcHttpContextItemDictionaryWrapper(IOwinContext Context) {
            _Context = Context;
        }

        public object this[object Key] {
            get {
                if (Key is string key && _Context.Environment.TryGetValue(key, out var Value)) return Value;
                return null;
            }
            // A key that is already present is overwritten and a new key is added, so a repeated
            // set replaces the value rather than adding a second entry.
            set {
                if (Key is string key) {
                    if (_Context.Environment.ContainsKey(key)) {
                        _Context.Environment[key] = value;
                    }
                    else {
                        _Context.Environment.Add(key, value);
                    }
                }
            }
        }

        public ICollection Keys => (ICollection)_Context.Environment.Keys;

        public ICollection Values => (ICollection)_Context.Environment.Values;

        public bool IsReadOnly => _Context.Environment.IsReadOnly;

        public bool IsFixedSize => false;

        public int Count => _Context.Environment.Count;

        /// <summary>
        /// Reading SyncRoot throws, so callers cannot lock on this dictionary.
        /// </summary>
        public object SyncRoot => throw new Exception("NoneSyncDictionary");

        public bool IsSynchronized => false;

        /// <summary>
        /// Unlike the indexer, a string key goes straight to the environment's Add without checking
        /// whether the key already exists.
        /// </summary>
        public void Add(object Key, object Value) {
            if (Key is string key) {
                _Context.Environment.Add(key, Value);
            }
        }

        public void Remove(object Key) {
            if (Key is string key) {
                _Context.Environment.Remove(key);
            }
        }

        public void Clear() {
            _Context.Environment.Clear();
        }

        /// <summary>
        /// Copies entries from the start of the environment into Array, beginning at Index, and
        /// stops when either runs out. For example, Index 2 with a length-5 array copies at most
        /// three entries. The stored items are KeyValuePair values, not DictionaryEntry.
        /// </summary>
        public void CopyTo(Array Array, int Index) {
            var V = _Context.Environment.GetEnumerator();

            for (int I = Index; I < Array.Length; I++) {
                if (!V.MoveNext()) break;

                Array.SetValue(V.Current, I);
            }
        }

        public bool Contains(object Key) {
            return Key is string skey && _Context.Environment.ContainsKey(skey);
        }

        public IDictionaryEnumerator GetEnumerator() {
            return new DictEnum(_Context.Environment.GetEnumerator());
        }

        /// <summary>
        /// Returns the raw environment enumerator, which yields KeyValuePair items rather than
        /// DictionaryEntry.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() {
            return _Context.Environment.GetEnumerator();
        }

        private class DictEnum : IDictionaryEnumerator {
            private readonly IEnumerator _InternEnumerator;

            public DictEnum(IEnumerator Enumerator) {
                _InternEnumerator = Enumerator;
            }

            public object Key {
                get {
                    if (!(Current is KeyValuePair<string, object> V)) return null;

                    return V.Key;
                }
            }
            public object Value {
                get {
                    if (!(Current is KeyValuePair<string, object> V)) return null;

                    return V.Value;
                }
            }
            public object Current => _InternEnumerator.Current;
            /// <summary>
            /// When Key is null because the current item is not a KeyValuePair&lt;string,
            /// object&gt;, the entry gets the text "Missing Key" instead.
            /// </summary>
            public DictionaryEntry Entry => new DictionaryEntry(Key ?? "Missing Key", Value);

            public void Reset() {
                _InternEnumerator.Reset();
            }

            public bool MoveNext() {
                return _InternEnumerator.MoveNext();
            }
        }
    }
}
