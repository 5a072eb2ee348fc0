/*
 * Runs the whole service as separate processes for the xUnit tests of the "Service" collection.
 * Test parallelization is off because all of these tests share one service and one database. The
 * constructor moves an existing database file aside and puts the netsh directory under the test
 * root at the front of PATH. It then starts a python update server on port 6070 and the service
 * under mono, and points setting 4 at a fresh temporary cache folder. Tests reach the service over
 * HTTP through the static Send helper and its JSON readers. Dispose kills both processes, restores
 * the database backup and removes the temporary files and folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Priletra.update.tests
{
    /// <summary>
    /// Startet den Stand-in des Hersteller-Update-Servers und den Dienst im Konsolenbetrieb wie im README,
    /// sichert eine vorhandene Datenbank und stellt sie am Ende wieder her.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public const string Address = "http://localhost:6060/";
        public const string DomainSid = "S-1-5-21-1004336348-1177238915-682003330";
        public const string Ws01Sid = DomainSid + "-1106";
        public const string Ws02Sid = DomainSid + "-1107";
        public const string VertriebSid = DomainSid + "-1103";
        /// <summary>
        /// Root climbs four levels from the test output directory: for example
        /// tests/bin/Debug/net48 goes up to the folder that holds tests, stubs and
        /// Priletra.update.service.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
        private static readonly string DatabaseFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Seltania GmbH\\Priletra.update");
        private static readonly string DatabasePath = DatabaseFolder + "\\Priletra.update.data.sdf";
        /// <summary>
        /// Each fixture gets its own cache folder and netsh file, named with a dashless GUID, so
        /// files from an earlier run cannot collide with them.
        /// </summary>
        public readonly string CachePath = Path.Combine(Path.GetTempPath(), "priletra-cache-" + Guid.NewGuid().ToString("N"));
        public readonly string NetshFile = Path.Combine(Path.GetTempPath(), "priletra-netsh-" + Guid.NewGuid().ToString("N"));
        private readonly Process UpdateServer;
        public Process Service { get; private set; }

        /// <summary>
        /// A field initializer runs before the constructor body, so this records whether the folder
        /// existed before the service could create it. Dispose removes the folder only when it did
        /// not exist.
        /// </summary>
        private readonly bool DatabaseFolderExisted = Directory.Exists(DatabaseFolder);

        public ServiceFixture()
        {
            // Renaming the existing database lets the service create a fresh one, and Dispose
            // moves the .bak file back afterwards.
            if (File.Exists(DatabasePath))
            {
                File.Move(DatabasePath, DatabasePath + ".bak");
            }
            // Processes started later inherit these variables. The netsh directory comes first in
            // PATH, so the service's netsh calls resolve there, and NETSH_SSLCERT_FILE names the
            // temporary file that Dispose deletes.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs", "netsh") + ":" + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("NETSH_SSLCERT_FILE", NetshFile);
            UpdateServer = Start("python3", $"\"{Path.Combine(Root, "stubs", "UpdateServer", "updateserver.py")}\" --port 6070", Root);
            StartService();
            // Setting 4 is written as admin, so the service keeps downloaded files in CachePath,
            // where the WebTests look for them.
            Send(HttpMethod.Put, "Settings/SetSetting/4?Value=" + Uri.EscapeDataString(CachePath), User: "admin");
        }

        /// <summary>Beendet den Dienst wie ein Absturz und startet ihn neu</summary>
        public void RestartService()
        {
            // Waiting for the killed process to exit ensures that two service processes never run
            // at once.
            Service.Kill();
            Service.WaitForExit();
            StartService();
        }

        private void StartService()
        {
            // The test output's parent folder is the build configuration, so for
            // tests/bin/Debug/net48 the service runs from Priletra.update.service/bin/Debug/net48.
            var ServiceFolder = Path.Combine(Root, "Priletra.update.service", "bin", new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48");
            Service = Start("mono", "Priletra.update.service.exe --console", ServiceFolder);
            // The loop polls every 500 ms for up to 240 tries, about two minutes. Send reports
            // connection failures as 503, so the loop keeps waiting until the anonymous endpoint
            // answers 200. If it never does, the method returns anyway.
            for (var I = 0; I < 240 && Send(HttpMethod.Get, "GetAllowedWorkstationProperties").StatusCode != HttpStatusCode.OK; I++)
            {
                Thread.Sleep(500);
            }
        }

        private Process Start(string FileName, string Arguments, string Folder)
        {
            return Process.Start(new ProcessStartInfo(FileName, Arguments) { WorkingDirectory = Folder, UseShellExecute = false });
        }

        /// <summary>Sendet eine Anfrage wie ein Client; mit User als Verzeichnisbenutzer (Basic); https nimmt das selbst erstellte Zertifikat an</summary>
        public static HttpResponseMessage Send(HttpMethod Method, string Path, object Body = null, string User = null, string Password = null, string Server = Address, string Content = null, string Accept = null)
        {
            using (var Client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator }) { Timeout = TimeSpan.FromSeconds(60) })
            {
                // Path is appended to Server unchanged, so because Address ends in a slash, paths
                // must not start with one. An empty path addresses the start page.
                var Request = new HttpRequestMessage(Method, Server + Path);
                if (Accept != null)
                {
                    Request.Headers.Add("Accept", Accept);
                }
                if (User != null)
                {
                    // Without an explicit password, the user "admin" gets the admin test password
                    // and every other user the common user password. Passing Password overrides
                    // this, which lets a test send a wrong one.
                    Password = Password ?? (User == "admin" ? "Admin123!" : "Anwender123!");
                    Request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(User + ":" + Password)));
                }
                if (Body != null || Content != null)
                {
                    // A raw Content string wins over Body and is sent as text/plain; otherwise
                    // Body is serialized to JSON.
                    Request.Content = new StringContent(Content ?? JsonConvert.SerializeObject(Body), Encoding.UTF8, Content == null ? "application/json" : "text/plain");
                }
                try
                {
                    // Blocking on Result wraps connection errors and the 60 s timeout in an
                    // AggregateException. That exception becomes a 503 response, so callers
                    // compare status codes instead of catching.
                    var Response = Client.SendAsync(Request).Result;
                    // The body is buffered before the client is disposed, so Text and Json can
                    // still read it after this method returns.
                    Response.Content.LoadIntoBufferAsync().Wait();
                    return Response;
                }
                catch (AggregateException)
                {
                    return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
                }
            }
        }

        public static string Text(HttpResponseMessage Response) => Response.Content.ReadAsStringAsync().Result;

        public static JToken Json(HttpResponseMessage Response) => JToken.Parse(Text(Response));

        /// <summary>Web API schreibt [Serializable]-Typen mit ihren Feldnamen, MvcHandler mit den Eigenschaften</summary>
        public static JToken Field(JToken Item, string Name) => Item[Name] ?? Item[$"<{Name}>k__BackingField"];

        /// <summary>Fragt die Updates für einen Arbeitsplatz ab wie Priletra.life (C2)</summary>
        public static JArray GetUpdateEntries(string Sid, string Name, int Mode = 3, string Server = Address, string Action = "Installation/GetUpdateEntries")
        {
            // The property whose Query is "1" receives the workstation name, alongside the fixed
            // answers -1 (SID) and -2 (name).
            var Queries = (JArray)Json(Send(HttpMethod.Get, "GetAllowedWorkstationProperties", Server: Server));
            var ComputerName = (int)Field(Queries.Children().First(X => (string)Field(X, "Query") == "1"), "ID");
            var Answers = new[] { new { Id = -1, Info = Sid }, new { Id = -2, Info = Name }, new { Id = ComputerName, Info = Name } };
            var Response = Send(HttpMethod.Post, $"{Action}?Mode={Mode}&Product[0]=Priletra.life&Version[0]=17.0.0.0&Product[1]=Priletra.addin&Version[1]=2.0.0.0", Answers, Server: Server);
            Assert.Equal(HttpStatusCode.OK, Response.StatusCode);
            return (JArray)Json(Response);
        }

        public void Dispose()
        {
            foreach (var Process in new[] { Service, UpdateServer })
            {
                // A process that has already exited is only waited on.
                if (!Process.HasExited)
                {
                    Process.Kill();
                }
                Process.WaitForExit();
            }
            // The test database is deleted first, so the backup can be moved back to the same
            // path.
            File.Delete(DatabasePath);
            if (File.Exists(DatabasePath + ".bak"))
            {
                File.Move(DatabasePath + ".bak", DatabasePath);
            }
            if (!DatabaseFolderExisted)
            {
                Directory.Delete(DatabaseFolder);
            }
            File.Delete(NetshFile);
            if (Directory.Exists(CachePath))
            {
                Directory.Delete(CachePath, true);
            }
        }
    }

    /// <summary>
    /// Every class marked [Collection("Service")] shares one ServiceFixture instance, so the
    /// service starts once per test run and WebTests receives that instance through its
    /// constructor.
    /// </summary>
    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
