// Stand-in for OWIN/Katana: replaces Microsoft.Owin.Hosting.WebApp (with Microsoft.Owin.Host.HttpListener) over System.Net.HttpListener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        public static IDisposable Start<TStartup>(string Url)
        {
            var Listener = new HttpListener();
            Listener.Prefixes.Add(Url.EndsWith("/") ? Url : Url + "/");
            var Builder = new AppBuilder();
            Builder.Properties["System.Net.HttpListener"] = Listener;
            typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) }).Invoke(Activator.CreateInstance<TStartup>(), new object[] { Builder });
            Listener.Start();
            var Server = new ListenerServer(Listener, Builder.Middlewares);
            Task.Run(Server.Accept);
            return Server;
        }
    }

    internal class ListenerServer : IDisposable
    {
        private readonly HttpListener Listener;
        private readonly List<Func<IOwinContext, Func<Task>, Task>> Middlewares;

        internal ListenerServer(HttpListener Listener, List<Func<IOwinContext, Func<Task>, Task>> Middlewares)
        {
            this.Listener = Listener;
            this.Middlewares = Middlewares;
        }

        internal async Task Accept()
        {
            while (true)
            {
                HttpListenerContext Listened;
                try
                {
                    Listened = await Listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => Serve(Listened));
            }
        }

        private async Task Serve(HttpListenerContext Listened)
        {
            var Context = new OwinContext(Listened);
            var Response = (OwinResponse)Context.Response;
            try
            {
                await Invoke(Context, 0);
            }
            catch (Exception)
            {
                Response.StatusCode = 500;
            }

            var Out = Listened.Response;
            Out.StatusCode = Response.StatusCode;
            if (Response.ReasonPhrase != null)
            {
                Out.StatusDescription = Response.ReasonPhrase;
            }

            foreach (var Header in Response.HeaderValues)
            {
                switch (Header.Key.ToLowerInvariant())
                {
                    case "content-type":
                        Out.ContentType = Header.Value.Last();
                        break;
                    case "content-length":
                    case "transfer-encoding":
                    case "keep-alive":
                    case "connection":
                        break;
                    default:
                        foreach (var Value in Header.Value)
                        {
                            Out.Headers.Add(Header.Key, Value);
                        }

                        break;
                }
            }

            var Bytes = ((MemoryStream)Response.Body).ToArray();
            Out.ContentLength64 = Bytes.Length;
            Out.OutputStream.Write(Bytes, 0, Bytes.Length);
            Out.Close();
        }

        private Task Invoke(OwinContext Context, int Index)
        {
            if (Index == Middlewares.Count)
            {
                var Response = (OwinResponse)Context.Response;
                Response.Status ??= 404;
                return Task.CompletedTask;
            }

            return Middlewares[Index](Context, () => Invoke(Context, Index + 1));
        }

        public void Dispose()
        {
            Listener.Stop();
            Listener.Close();
        }
    }
}
