/*
 * Supplies RazorEngine with the strings it writes into template output. Plain values are
 * HTML-encoded, while values already encoded and System.Web HtmlString markup pass through without
 * further encoding.
 */
using System.Web;
using RazorEngine.Text;

namespace Priletra.update.service.MvcHandler {
    internal class MvcStringFactory : IEncodedStringFactory {
        public IEncodedString CreateEncodedString(string Value) {
            return new HtmlEncodedString(Value ?? string.Empty);
        }

        public IEncodedString CreateEncodedString(object Value) {
            if (Value is HtmlEncodedString encoded) return encoded;
            if (Value is HtmlString html) return new HtmlStringWrapper(html);

            // A null value becomes an empty string.
            return new HtmlEncodedString(Value?.ToString() ?? string.Empty);
        }

        /// <summary>
        /// Keeps the HtmlString text as it is, so markup from MVC helpers is not encoded a second
        /// time.
        /// </summary>
        public class HtmlStringWrapper : IEncodedString {
            private readonly string _String;

            public HtmlStringWrapper(HtmlString Value) {
                _String = Value.ToString();
            }

            public string ToEncodedString() {
                return _String;
            }

            public override string ToString() {
                return _String;
            }
        }
    }
}
