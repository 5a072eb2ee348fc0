// Stand-in for OWIN/Katana: replaces Owin.WebApiAppBuilderExtensions (UseWebApi) of Microsoft.AspNet.WebApi.Owin.
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Web.Http;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder App, HttpConfiguration Configuration)
        {
            var Invoker = new HttpMessageInvoker(new HttpServer(Configuration));
            return App.Use(async (Context, Next) =>
            {
                // The request gets no OWIN context or principal here, whereas Katana's Web API
                // adapter gives the controllers the OWIN request's user.
                var Request = new HttpRequestMessage(new HttpMethod(Context.Request.Method), Context.Request.Uri)
                {
                    Content = new StreamContent(Context.Request.Body)
                };
                foreach (var Header in Context.Request.Headers)
                {
                    if (!Request.Headers.TryAddWithoutValidation(Header.Key, Header.Value))
                    {
                        Request.Content.Headers.TryAddWithoutValidation(Header.Key, Header.Value);
                    }
                }

                var Response = await Invoker.SendAsync(Request, CancellationToken.None);
                Context.Response.StatusCode = (int)Response.StatusCode;
                Context.Response.ReasonPhrase = Response.ReasonPhrase;
                var Headers = Response.Content == null ? Response.Headers : Response.Headers.Concat(Response.Content.Headers);
                foreach (var Header in Headers)
                {
                    foreach (var Value in Header.Value)
                    {
                        Context.Response.Headers.Append(Header.Key, Value);
                    }
                }

                if (Response.Content != null)
                {
                    await Response.Content.CopyToAsync(Context.Response.Body);
                }
            });
        }
    }
}
