// Stand-in for OWIN/Katana: replaces Microsoft.Owin.IOwinContext, IOwinRequest and IOwinResponse (with their Katana implementations over System.Net.HttpListener).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using Microsoft.Owin.Security;

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        IOwinRequest Request { get; }

        IOwinResponse Response { get; }

        IAuthenticationManager Authentication { get; }

        IDictionary<string, object> Environment { get; }
    }

    public interface IOwinRequest
    {
        string Method { get; }

        Uri Uri { get; }

        QueryString QueryString { get; }

        IReadableStringCollection Query { get; }

        IHeaderDictionary Headers { get; }

        RequestCookieCollection Cookies { get; }

        Stream Body { get; set; }

        string ContentType { get; }

        string Accept { get; }

        string RemoteIpAddress { get; }

        int? RemotePort { get; }

        IPrincipal User { get; }
    }

    public interface IOwinResponse
    {
        int StatusCode { get; set; }

        string ReasonPhrase { get; set; }

        string ContentType { get; set; }

        IHeaderDictionary Headers { get; }

        Stream Body { get; }

        ResponseCookieCollection Cookies { get; }
    }

    internal class OwinContext : IOwinContext
    {
        internal OwinContext(HttpListenerContext Context)
        {
            var Owin = new OwinResponse();
            Response = Owin;
            Authentication = new OwinAuthenticationManager(Context, Owin);
            Request = new OwinRequest(Context.Request, Authentication);
        }

        public IOwinRequest Request { get; }

        public IOwinResponse Response { get; }

        public IAuthenticationManager Authentication { get; }

        /// <summary>
        /// Starts empty and is not linked to the request or response, unlike Katana's OWIN
        /// environment, which carries the owin.* request and response keys.
        /// </summary>
        public IDictionary<string, object> Environment { get; } = new Dictionary<string, object>();
    }

    internal class OwinRequest : IOwinRequest
    {
        private readonly HttpListenerRequest Listened;
        private readonly IAuthenticationManager Authentication;

        internal OwinRequest(HttpListenerRequest Request, IAuthenticationManager Authentication)
        {
            Listened = Request;
            this.Authentication = Authentication;
            Body = Request.InputStream;
            foreach (var Key in Request.Headers.AllKeys)
            {
                HeaderValues.Append(Key, Request.Headers[Key]);
            }

            QueryString = new QueryString(Request.Url.Query.Length > 1 ? Request.Url.Query.Substring(1) : null);
            Query = StringValues.ParseQuery(QueryString.Value);
            Cookies = new RequestCookieCollection(Request.Cookies.Cast<Cookie>().Select(C => new KeyValuePair<string, string>(C.Name, C.Value)).ToList());
        }

        private readonly StringValues HeaderValues = new();

        public string Method => Listened.HttpMethod;

        public Uri Uri => Listened.Url;

        public QueryString QueryString { get; }

        public IReadableStringCollection Query { get; }

        public IHeaderDictionary Headers => HeaderValues;

        public RequestCookieCollection Cookies { get; }

        public Stream Body { get; set; }

        public string ContentType => Headers["Content-Type"];

        public string Accept => Headers["Accept"];

        public string RemoteIpAddress => Listened.RemoteEndPoint?.Address.ToString();

        public int? RemotePort => Listened.RemoteEndPoint?.Port;

        public IPrincipal User => Authentication.User;
    }

    internal class OwinResponse : IOwinResponse
    {
        internal int? Status;
        internal readonly StringValues HeaderValues = new();

        internal OwinResponse()
        {
            Cookies = new ResponseCookieCollection(HeaderValues);
        }

        public int StatusCode
        {
            get => Status ?? 200;
            set => Status = value;
        }

        public string ReasonPhrase { get; set; }

        public string ContentType
        {
            get => Headers["Content-Type"];
            set => HeaderValues["Content-Type"] = new[] { value };
        }

        public IHeaderDictionary Headers => HeaderValues;

        public Stream Body { get; } = new ResponseBuffer();

        public ResponseCookieCollection Cookies { get; }
    }

    // Buffers the response; callers close the body before the response is sent.
    internal class ResponseBuffer : MemoryStream
    {
        protected override void Dispose(bool Disposing)
        {
        }
    }
}
