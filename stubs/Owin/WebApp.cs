// Stand-in for OWIN/Katana: replaces Microsoft.Owin.Hosting.WebApp (with Microsoft.Owin.Host.HttpListener) over System.Net.HttpListener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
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
            // Only a public Configuration(IAppBuilder) method is found; if none exists this throws
            // a NullReferenceException, instead of Katana's startup discovery and its error.
            typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) }).Invoke(Activator.CreateInstance<TStartup>(), new object[] { Builder });
            if (Url.StartsWith("https:", StringComparison.OrdinalIgnoreCase))
            {
                UseSslBinding(new Uri(Url.Replace("*", "localhost").Replace("+", "localhost")).Port);
            }
            Listener.Start();
            var Server = new ListenerServer(Listener, Builder.Middlewares);
            Task.Run(Server.Accept);
            return Server;
        }

        /// <summary>
        /// Stands in for http.sys serving the port with the certificate that netsh bound to it: Mono's HttpListener
        /// takes it from ApplicationData/.mono/httplistener/{port}.cer and {port}.pvk
        /// </summary>
        private static void UseSslBinding(int Port)
        {
            var BindingFile = Environment.GetEnvironmentVariable("NETSH_SSLCERT_FILE") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".netsh-sslcert");
            var Binding = File.Exists(BindingFile) ? File.ReadAllLines(BindingFile).Select(X => X.Split(' ')).FirstOrDefault(X => X.Length > 1 && X[0].EndsWith(":" + Port)) : null;
            if (Binding == null)
            {
                return;
            }

            var Store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            Store.Open(OpenFlags.ReadOnly);
            var Certificate = Store.Certificates.Find(X509FindType.FindByThumbprint, Binding[1], false).OfType<X509Certificate2>().FirstOrDefault();
            Store.Close();
            if (Certificate == null)
            {
                return;
            }

            var Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener");
            Directory.CreateDirectory(Folder);
            File.WriteAllBytes(Path.Combine(Folder, Port + ".cer"), Certificate.RawData);
            var Key = ((RSACryptoServiceProvider)Certificate.PrivateKey).ExportCspBlob(true);
            using (var Writer = new BinaryWriter(File.Create(Path.Combine(Folder, Port + ".pvk"))))
            {
                foreach (var Value in new uint[] { 0xb0b5f11e, 0, 1, 0, 0, (uint)Key.Length })
                {
                    Writer.Write(Value);
                }

                Writer.Write(Key);
            }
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

            // Unlike Katana, which streams the body as middleware writes it, nothing reaches the
            // client until the whole pipeline has finished. Content-Length is then taken from the
            // buffer, and the Content-Length, Transfer-Encoding, Keep-Alive and Connection headers
            // set by middleware are dropped in the loop above.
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
