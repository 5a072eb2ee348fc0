/*
 * Checks the ServerApi endpoints that move the web and update servers, change the admin role and
 * other settings, bind SSL certificates and produce registry files. Restarts take effect only
 * after a delay, so WaitFor polls a status until it reaches the expected value. Each test puts
 * addresses, role and paths back in a finally block, so later tests find the servers on port 6060.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using static Priletra.update.tests.ServiceFixture;

namespace Priletra.update.tests
{
    [Collection("Service")]
    public class ServerApiTests
    {
        private readonly ServiceFixture Fixture;

        public ServerApiTests(ServiceFixture Fixture)
        {
            this.Fixture = Fixture;
        }

        /// <summary>Neustarts laufen 500 ms verzögert an: erst danach auf den neuen Stand warten</summary>
        private static void WaitFor(Func<HttpStatusCode> Status, HttpStatusCode Expected)
        {
            // Waits 1.5 s, then checks up to 120 times at 250 ms intervals, about 30 s more, and
            // asserts on one last check.
            Thread.Sleep(1500);
            for (var I = 0; I < 120 && Status() != Expected; I++)
            {
                Thread.Sleep(250);
            }
            Assert.Equal(Expected, Status());
        }

        private static HttpStatusCode Page(string Server) => Send(HttpMethod.Get, "App/Index", User: "admin", Server: Server).StatusCode;

        [Fact]
        public void RestartWebServerMovesPagesToNewAddress()
        {
            // Moves the web server to port 6062, so its address no longer matches the update
            // server's 6060 and the update server starts on its own.
            Send(HttpMethod.Post, "ServerApi/RestartWebServer", "http://*:6062/");
            try
            {
                WaitFor(() => Page("http://localhost:6062/"), HttpStatusCode.OK);
                // Port 6060 now answers 404, because the update server routes only to Installation
                // actions and has no App page.
                Assert.Equal(HttpStatusCode.NotFound, Page(Address));
            }
            finally
            {
                // At this point the web server answers only on 6062, so the request to move back
                // goes there.
                Send(HttpMethod.Post, "ServerApi/RestartWebServer", "http://*:6060/", Server: "http://localhost:6062/");
                WaitFor(() => Page(Address), HttpStatusCode.OK);
            }
            Assert.Equal(HttpStatusCode.ServiceUnavailable, Page("http://localhost:6062/"));
        }

        [Fact]
        public void RestartUpdateServerStartsSeparateUpdateServer()
        {
            const string UpdateAddress = "http://localhost:6061/";
            // Port 6061 differs from the web server's 6060, so a separate update server starts
            // there and answers the update API.
            Send(HttpMethod.Post, "ServerApi/RestartUpdateServer", "http://*:6061/");
            try
            {
                WaitFor(() => Send(HttpMethod.Get, "GetAllowedWorkstationProperties", Server: UpdateAddress).StatusCode, HttpStatusCode.OK);
                Assert.Equal(new[] { 1702, 2301 }, GetUpdateEntries(Ws01Sid, "WS01", Server: UpdateAddress, Action: "GetUpdateEntries").Select(X => (int)Field(X, "ID")).OrderBy(X => X));
                Send(HttpMethod.Post, "ServerApi/RestartWebServer", "http://*:6060/");
                WaitFor(() => Page(Address), HttpStatusCode.OK);
            }
            finally
            {
                // Back at 6060 the two addresses match, so no separate update server starts. Port
                // 6061 must stop answering while the main address still serves the update API.
                Send(HttpMethod.Post, "ServerApi/RestartUpdateServer", "http://*:6060/");
            }
            WaitFor(() => Send(HttpMethod.Get, "GetAllowedWorkstationProperties", Server: UpdateAddress).StatusCode, HttpStatusCode.ServiceUnavailable);
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, "GetAllowedWorkstationProperties").StatusCode);
        }

        [Fact]
        public void ChangeAdminRoleTakesOnlyKnownGroups()
        {
            try
            {
                Assert.Equal("UpdateAdmins", (string)Json(Send(HttpMethod.Post, "ServerApi/ChangeAdminRole", "UpdateAdmins")));
                // An unknown group leaves the role at UpdateAdmins. After that, only admin, not
                // anwender, may open pages.
                Assert.Equal("UpdateAdmins", (string)Json(Send(HttpMethod.Post, "ServerApi/ChangeAdminRole", "Unbekannt")));
                Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "App/Index", User: "anwender").StatusCode);
                Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, "App/Index", User: "admin").StatusCode);
            }
            finally
            {
                // Restores the role that lets anwender open pages, which the last assertion
                // checks.
                Send(HttpMethod.Post, "ServerApi/ChangeAdminRole", "Domain Users");
            }
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, "App/Index", User: "anwender").StatusCode);
        }

        private static JToken UpdateSettings(object Settings)
        {
            // Posts the settings, requires 200 and waits until pages answer again before returning
            // the JSON answer.
            var Response = Send(HttpMethod.Post, "ServerApi/UpdateSettings", Settings);
            Assert.Equal(HttpStatusCode.OK, Response.StatusCode);
            WaitFor(() => Page(Address), HttpStatusCode.OK);
            return Json(Response);
        }

        [Fact]
        public void UpdateSettingsAppliesAddressesRoleAndSslBinding()
        {
            var Store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            Store.Open(OpenFlags.ReadOnly);
            // Takes the first certificate with a private key from the local machine's personal
            // store. Fixture.NetshFile is later searched for the lower-case thumbprint.
            var Thumbprint = Store.Certificates.OfType<X509Certificate2>().First(X => X.HasPrivateKey).Thumbprint.ToLowerInvariant();
            Store.Close();
            var CachePath = Path.Combine(Fixture.CachePath, "neu");
            // An https update address without a thumbprint is rejected with 500.
            Assert.Equal(HttpStatusCode.InternalServerError, Send(HttpMethod.Post, "ServerApi/UpdateSettings", new { UpdateServer = "https://*:6443/", WebServer = "http://*:6060/" }).StatusCode);

            var Plain = new { AdminRoll = "UpdateAdmins", UpdateServer = "http://*:6060/", WebServer = "http://*:6060/", Path = CachePath };
            // The settings are sent twice, so the second call finds nothing changed and reports no
            // web server restart; the cache folder is also created.
            UpdateSettings(Plain);
            var Unchanged = UpdateSettings(Plain);
            Assert.False((bool)Unchanged["WebServerRestarted"]);
            Assert.Equal("UpdateAdmins", (string)Unchanged["AdminRoll"]);
            Assert.Equal(CachePath, (string)Unchanged["Path"]);
            Assert.True(Directory.Exists(CachePath));

            // Switching the update server to https with the thumbprint, sent as Fingerabdruck,
            // restarts the web server and writes the thumbprint to Fixture.NetshFile.
            var Secure = UpdateSettings(new { AdminRoll = "UpdateAdmins", UpdateServer = "https://*:6443/", WebServer = "http://*:6060/", Fingerabdruck = Thumbprint, Path = CachePath });
            Assert.True((bool)Secure["WebServerRestarted"]);
            Assert.Equal("https://*:6443/", (string)Secure["UpdateServer"]);
            Assert.Contains(Thumbprint, File.ReadAllText(Fixture.NetshFile));
            WaitFor(() => Send(HttpMethod.Get, "GetAllowedWorkstationProperties", Server: "https://localhost:6443/").StatusCode, HttpStatusCode.OK);
            Assert.NotEmpty((JArray)Json(Send(HttpMethod.Get, "GetAllowedWorkstationProperties", Server: "https://localhost:6443/")));

            // An empty role comes back as null, and returning to http removes the thumbprint from
            // Fixture.NetshFile.
            var Back = UpdateSettings(new { AdminRoll = "", UpdateServer = "http://*:6060/", WebServer = "http://*:6060/", Path = Fixture.CachePath });
            Assert.Null((string)Back["AdminRoll"]);
            Assert.Equal("http://*:6060/", (string)Back["UpdateServer"]);
            Assert.DoesNotContain(Thumbprint, File.ReadAllText(Fixture.NetshFile));
            foreach (var Extension in new[] { ".cer", ".pvk" })
            {
                // Deletes the certificate and key files for port 6443 from the .mono/httplistener
                // folder, where Mono's HttpListener looks for a port's certificate.
                File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener", "6443" + Extension));
            }
        }

        [Fact]
        public void RegFileCarriesUpdateServerAddressAndMode()
        {
            // Setting 1 holds the address that the registry file reports.
            Send(HttpMethod.Put, "Settings/SetSetting/1?Value=" + Uri.EscapeDataString("http://*:6060/"), User: "admin");

            var RegFile = Text(Send(HttpMethod.Get, "ServerApi/RegFile/2"));

            // The "*" host is written as this machine's host name, and the file for ID 2 names
            // mode Fast.
            Assert.Contains($"\"UpdateServiceAddress\"=\"http://{Dns.GetHostName()}:6060/\"", RegFile);
            Assert.Contains("\"UpdateModus\" = \"Fast\"", RegFile);
            // An empty ID and ID 7 both write UpdateModusFixed as 0.
            Assert.Contains("\"UpdateModusFixed\"=dword:00000000", Text(Send(HttpMethod.Get, "ServerApi/RegFile?Id=")));
            Assert.Contains("\"UpdateModusFixed\"=dword:00000000", Text(Send(HttpMethod.Get, "ServerApi/RegFile/7")));
        }
    }
}
