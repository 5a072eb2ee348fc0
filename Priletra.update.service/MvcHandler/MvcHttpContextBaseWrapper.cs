/*
 * Adapts an OWIN request context to System.Web's HttpContextBase so MVC code can run on it. The
 * constructor builds response, request and item-dictionary wrappers over the same OWIN context.
 * GetService lazily creates one instance per requested type and caches it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using Microsoft.Owin;

namespace Priletra.update.service.MvcHandler {
    internal class MvcHttpContextBaseWrapper : HttpContextBase {
        private readonly Dictionary<Type, object> _Services = new Dictionary<Type, object>();
        private readonly IOwinContext _Context;

        public override HttpResponseBase Response { get; }
        public override HttpRequestBase Request { get; }
        public override IDictionary Items { get; }
        public override Cache Cache { get; } = new Cache();

        /// <summary>
        /// The SimpleWorkerRequest receives this writer when it is first created and is then
        /// cached, so Writer must be set before the first GetService call for HttpWorkerRequest.
        /// </summary>
        public TextWriter Writer;

        public MvcHttpContextBaseWrapper(IOwinContext Context) {
            _Context = Context;

            Response = new MvcHttpResponseWrapper(_Context.Response);
            Request = new MvcHttpRequestWrapper(_Context.Request);
            Items = new MvcHttpContextItemDictionaryWrapper(_Context);
        }

        public override object GetService(Type ServiceType) {
            lock (_Services) {
                if (!_Services.ContainsKey(ServiceType)) {
                    // Activator.CreateInstance needs a public parameterless constructor on the
                    // requested type, or it throws.
                    _Services.Add(ServiceType, ServiceType == typeof(HttpWorkerRequest) ?
                        new SimpleWorkerRequest(_Context.Request.Uri.ToString(), _Context.Request.QueryString.Value, Writer) :
                        Activator.CreateInstance(ServiceType)
                    );
                }
            }
            return _Services[ServiceType];
        }
    }
}
