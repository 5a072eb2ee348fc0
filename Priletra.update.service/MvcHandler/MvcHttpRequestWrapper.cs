/*
 * Presents an OWIN request to MVC as an HttpRequestBase. The constructor copies cookies and
 * headers into System.Web collections once, so later changes to the OWIN request do not appear in
 * them. Path, Url, RawUrl and UserAgent read the OWIN request on every call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using Microsoft.Owin;

namespace Priletra.update.service.MvcHandler {
    internal class MvcHttpRequestWrapper : HttpRequestBase {
        private readonly IOwinRequest _Request;

        public MvcHttpRequestWrapper(IOwinRequest Request) {
            _Request = Request;

            Cookies = new HttpCookieCollection();

            foreach (KeyValuePair<string, string> Cookie in Request.Cookies) {
                Cookies.Add(new HttpCookie(Cookie.Key, Cookie.Value));
            }

            Headers = new NameValueCollection();
            foreach (KeyValuePair<string, string[]> Header in Request.Headers) {
                // A header with several values becomes several Add calls under the same name,
                // which NameValueCollection gathers under one key.
                foreach (var V in Header.Value) {
                    Headers.Add(Header.Key, V);
                }
            }

            var Caps = new HttpBrowserCapabilities();
            // The capability table holds only one entry, the user agent under the empty key, so
            // Browser carries no other capability data.
            var CapsHashtable = new Hashtable(180, StringComparer.OrdinalIgnoreCase) {
                { string.Empty, UserAgent }
            };

            Caps.Capabilities = CapsHashtable;

            Browser = new HttpBrowserCapabilitiesWrapper(Caps);
        }

        public override HttpBrowserCapabilitiesBase Browser { get; }
        public sealed override NameValueCollection Headers { get; }
        public sealed override HttpCookieCollection Cookies { get; }
        public override string AppRelativeCurrentExecutionFilePath => "~/";
        /// <summary>
        /// Drops the first character of Path, so "/home/index" becomes "home/index".
        /// </summary>
        public override string PathInfo => Path?.Substring(1);
        public override string ApplicationPath => HttpRuntime.AppDomainAppVirtualPath;
        public override string PhysicalApplicationPath => HttpRuntime.AppDomainAppPath;
        public override string Path => _Request.Uri.LocalPath;
        /// <summary>
        /// For path "/a" with query "x=1" this gives "/a?x=1"; without a query no "?" is added.
        /// </summary>
        public override string RawUrl => _Request.Uri.LocalPath + (_Request.QueryString.HasValue ? "?" + _Request.QueryString.Value : "");
        public sealed override string UserAgent => _Request.Headers["User-Agent"];
        public override Uri Url => _Request.Uri;
    }
}
