/*
 * Presents an OWIN response as an HttpResponseBase. Cookies collected in the System.Web collection
 * reach the OWIN response only when Finish is called.
 */
using System.IO;
using System.Web;
using Microsoft.Owin;

namespace Priletra.update.service.MvcHandler {
    internal class MvcHttpResponseWrapper : HttpResponseBase {
        private readonly IOwinResponse _Response;

        public override HttpCookieCollection Cookies { get; }
        public sealed override TextWriter Output { get; set; }

        public MvcHttpResponseWrapper(IOwinResponse Response) {
            _Response = Response;

            Cookies = new HttpCookieCollection();
            // StreamWriter buffers, so text written to Output reaches the OWIN body only after it
            // is flushed.
            Output = new StreamWriter(Response.Body);
        }

        public override string ApplyAppPathModifier(string VirtualPath) {
            return VirtualPath;
        }

        public void Finish() {
            foreach (HttpCookie V in Cookies) {
                _Response.Cookies.Append(V.Name, V.Value);
            }
        }
    }
}
