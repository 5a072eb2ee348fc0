/*
 * Drives the service's admin pages and JSON actions as the admin user over HTTP. Many tests check
 * the effects afterwards by reading the database through Context.NewContext. Page asserts 200 and
 * returns the HTML, while Call returns parsed JSON without checking the status. Several tests
 * first report a workstation through GetUpdateEntries, so that workstations, answers and the
 * update IDs requested later exist. One test calls UpdateService directly in the test process.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;
using Priletra.update.data;
using Priletra.update.service;
using Xunit;
using static Priletra.update.tests.ServiceFixture;

namespace Priletra.update.tests
{
    [Collection("Service")]
    public class WebTests
    {
        private readonly ServiceFixture Fixture;

        public WebTests(ServiceFixture Fixture)
        {
            this.Fixture = Fixture;
        }

        private static string Page(string Path)
        {
            var Response = Send(HttpMethod.Get, Path, User: "admin");
            Assert.Equal(HttpStatusCode.OK, Response.StatusCode);
            return Text(Response);
        }

        /// <summary>
        /// A body that is not JSON makes JToken.Parse throw, which fails the calling test.
        /// </summary>
        private static JToken Call(HttpMethod Method, string Path, object Body = null) => Json(Send(Method, Path, Body, User: "admin"));

        [Fact]
        public void StartPageRendersWithLayout()
        {
            // The empty path reaches the start page, which must render exactly like App/Index.
            var Start = Page("");
            Assert.Contains("<title>Priletra.Update - Start</title>", Start);
            Assert.Contains("<link href=\"/Content/css\" rel=\"stylesheet\"", Start);
            Assert.Equal(Start, Page("App/Index"));
            // /proc/<pid>/fd lists the descriptors the service process holds open. The check
            // requires that no .cshtml view file stays open after rendering.
            var OpenFiles = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ls", $"-l /proc/{Fixture.Service.Id}/fd") { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.DoesNotContain(".cshtml", OpenFiles.StandardOutput.ReadToEnd());
        }

        [Fact]
        public void ConnectionPageShowsUpdateServiceUrl()
        {
            // Setting 1 gets a wildcard host, and the connection page is expected to show it with
            // the machine's DNS host name in place of the asterisk.
            Send(HttpMethod.Put, "Settings/SetSetting/1?Value=" + Uri.EscapeDataString("http://*:6060/"), User: "admin");
            Assert.Contains($"http://{Dns.GetHostName()}:6060/", Page("Connection/Index"));
        }

        [Fact]
        public void UpdateCachePageForgetsMissingFiles()
        {
            GetUpdateEntries(Ws01Sid, "WS01");
            // PreGetUpdate is called anonymously and is expected to return the JSON string
            // "Download Finished" once the msi file sits under the version folder of the cache.
            Assert.Equal("Download Finished", (string)Json(Send(HttpMethod.Get, "PreGetUpdate?ID=2301")));
            Assert.Contains($"<td>{Path.Combine("2.3.0.0", "Priletra.addin_2.3.0.0.msi")}</td>", Page("UpdateCache/Index"));

            // The file is deleted behind the service's back, so the next page load must drop both
            // the table row and the UpdateCache record.
            File.Delete(Path.Combine(Fixture.CachePath, "2.3.0.0", "Priletra.addin_2.3.0.0.msi"));
            Assert.DoesNotContain("Priletra.addin_2.3.0.0.msi", Page("UpdateCache/Index"));
            using (var Db = Context.NewContext())
            {
                Assert.False(Db.UpdateCache.Any(X => X.Version == "2.3.0.0"));
            }
        }

        [Fact]
        public void CacheEntriesListAndDeleteFiles()
        {
            GetUpdateEntries(Ws01Sid, "WS01");
            Send(HttpMethod.Get, "PreGetUpdate?ID=1702");
            var FileName = Path.Combine(Fixture.CachePath, "17.2.0.0", "Priletra.life_17.2.0.0.msi");
            // Dateiname holds the full path under CachePath, so the entry is found by comparing it
            // with the combined path.
            var Entry = ((JArray)Call(HttpMethod.Get, "Cache/CacheEntries")).Single(X => (string)X["Dateiname"] == FileName);
            Assert.Equal("17.2.0.0", (string)Call(HttpMethod.Get, "Cache/CacheEntry/" + Entry["Id"])["Version"]);

            Assert.True((bool)Call(HttpMethod.Delete, "Cache/DelCacheEntry/" + Entry["Id"]));
            Assert.Empty(((JArray)Call(HttpMethod.Get, "Cache/CacheEntries")).Where(X => (string)X["Dateiname"] == FileName));
            // The loop polls up to 20 times every 250 ms, about five seconds, because the file may
            // disappear only after the delete call has returned.
            for (var I = 0; I < 20 && File.Exists(FileName); I++)
            {
                Thread.Sleep(250);
            }
            Assert.False(File.Exists(FileName));
        }

        [Fact]
        public void QueriesAreAddedAndDeletedWithTheirInfos()
        {
            // A Modus 1 query takes a registry path. A Modus 0 query with "11" comes back with the
            // default TextFormat "{Version}".
            var Registry = Call(HttpMethod.Post, "Query/Query", new { Bezeichnung = "Office", Modus = 1, Query = @"HKLM\Software\Office" });
            var Id = (int)Registry["Id"];
            Assert.Equal("Office", (string)Call(HttpMethod.Get, "Query/Query/" + Id)["Bezeichnung"]);
            var Standard = Call(HttpMethod.Post, "Query/Query", new { Bezeichnung = ".NET", Modus = 0, Query = "11" });
            Assert.Equal("{Version}", (string)Standard["TextFormat"]);
            Assert.Contains(Call(HttpMethod.Get, "Query/Queries"), X => (int)X["Id"] == (int)Standard["Id"]);
            // The anonymous Installation/ list spells the key "ID" and carries the Modus of the
            // new query.
            Assert.Contains((JArray)Json(Send(HttpMethod.Get, "Installation/GetAllowedWorkstationProperties")), X => (int)X["ID"] == Id && (int)X["Modus"] == 1);

            // The new query is answered as the third entry, and the service must store the answer
            // "16.0" as its WorkstationInfos text.
            var Answers = new[] { new { Id = -1, Info = Ws01Sid }, new { Id = -2, Info = "WS01" }, new { Id, Info = "16.0" } };
            Send(HttpMethod.Post, "Installation/GetUpdateEntries?Mode=3&Product[0]=Priletra.life&Version[0]=17.0.0.0", Answers);
            using (var Db = Context.NewContext())
            {
                Assert.Equal("16.0", Db.WorkstationInfos.Single(X => X.UpdateQueryID == Id).Text);
            }

            // Deleting the query must also remove its WorkstationInfos rows. The standard query is
            // then cleaned up without checking the result.
            Assert.True((bool)Call(HttpMethod.Delete, "Query/DelQuery/" + Id));
            Send(HttpMethod.Delete, "Query/DelQuery/" + Standard["Id"], User: "admin");
            using (var Db = Context.NewContext())
            {
                Assert.False(Db.WorkstationInfos.Any(X => X.UpdateQueryID == Id));
                Assert.False(Db.UpdateQueries.Any(X => X.ID == Id));
            }
        }

        [Fact]
        public void WorkstationQueriesPageStoresStandardQueries()
        {
            using (var Db = Context.NewContext())
            {
                // Both the queries and the infos referring to them are removed, so opening the
                // page must recreate all 13 standard queries.
                Db.WorkstationInfos.RemoveRange(Db.WorkstationInfos);
                Db.UpdateQueries.RemoveRange(Db.UpdateQueries);
                Db.SaveChanges();
            }
            var Queries = Page("WorkstationQueries/Index");
            Assert.Contains("Computername", Queries);
            using (var Db = Context.NewContext())
            {
                Assert.Equal(13, Db.UpdateQueries.Count());
            }
        }

        [Fact]
        public void WorkstationsAreListedAndDeleted()
        {
            GetUpdateEntries(Ws02Sid, "WS02");
            var Workstation = ((JArray)Call(HttpMethod.Get, "Workstation/Workstations")).Single(X => (string)X["Sid"] == Ws02Sid);
            Assert.Contains(Workstation["Infos"], X => (string)X["Bezeichnung"] == "Computername" && (string)X["Text"] == "WS02");
            Assert.Equal("WS02", (string)Call(HttpMethod.Get, "Workstation/Workstation/" + Workstation["Id"])["Bezeichnung"]);

            Assert.True((bool)Call(HttpMethod.Delete, "Workstation/DelWorkstation/" + Workstation["Id"]));
            Assert.DoesNotContain(Call(HttpMethod.Get, "Workstation/Workstations"), X => (string)X["Sid"] == Ws02Sid);
        }

        [Fact]
        public void WorkstationListShowsClientsWithAnswers()
        {
            GetUpdateEntries(Ws01Sid, "WS01");
            var List = Page("WorkstationList/Index");
            Assert.Contains(Ws01Sid, List);
            Assert.Contains("Computername: WS01", List);
            Assert.Contains("Priletra.life - Version: 17.0.0.0", List);
        }

        [Fact]
        public void SettingsAreListedReadAndWritten()
        {
            var Settings = (JArray)Call(HttpMethod.Get, "Settings/GetSettings");
            // Exactly four settings come back in Id order, so index 3 is setting 4, which holds
            // the cache path written by the fixture.
            Assert.Equal(new[] { 1, 2, 3, 4 }, Settings.Select(X => (int)X["Id"]));
            Assert.Equal("Pfad für die Temporären Dateien", (string)Settings[3]["Bezeichnung"]);
            Assert.Equal(Fixture.CachePath, (string)Settings[3]["Wert"]);

            Send(HttpMethod.Put, "Settings/SetSetting/1?Value=" + Uri.EscapeDataString("http://*:6060/"), User: "admin");
            Assert.Equal("http://*:6060/", (string)Call(HttpMethod.Get, "Settings/GetSetting/1"));
        }

        [Fact]
        public void ServerSettingsPageShowsSslBindingAndCertificates()
        {
            const string Thumbprint = "00112233445566778899aabbccddeeff00112233";
            // AddSSL runs in the test process, which has the same PATH and NETSH_SSLCERT_FILE that
            // the fixture gave the service. The finally block removes the binding even when an
            // assertion fails.
            UpdateService.AddSSL("http://*:6060/", Thumbprint);
            try
            {
                var Settings = Page("ServerSettings/Index");
                Assert.Contains($"<th>SSL-Zertifikat</th><td>{Thumbprint}</td>", Settings);
                Assert.Contains("<h2>Zertifikate</h2>", Settings);
            }
            finally
            {
                UpdateService.RemoveSSL("http://*:6060/");
            }
            Assert.Null(UpdateService.GetSSL("http://*:6060/"));
        }

        [Fact]
        public void PermissionTogglesFollowTheirStates()
        {
            try
            {
                // An empty Sid toggles between false and true. A group Sid cycles through false,
                // true and null, and ToggleForce cycles through true, false and null. The finally
                // block clears all permissions for the other tests.
                Assert.False((bool?)Call(HttpMethod.Put, "Permission/StdPermission?Sid="));
                Assert.True((bool?)Call(HttpMethod.Put, "Permission/StdPermission?Sid="));
                Assert.Equal(new bool?[] { false, true, null }, Enumerable.Range(0, 3).Select(X => (bool?)Call(HttpMethod.Put, "Permission/StdPermission?Sid=" + VertriebSid)));
                Assert.Equal(new bool?[] { true, false, null }, Enumerable.Range(0, 3).Select(X => (bool?)Call(HttpMethod.Post, "Permission/ToggleForce/1702?Sid=" + VertriebSid)));
            }
            finally
            {
                using (var Db = Context.NewContext())
                {
                    Db.UpdatePermissions.RemoveRange(Db.UpdatePermissions);
                    Db.SaveChanges();
                }
            }
        }

        [Fact]
        public void UpdatePermissionPageShowsUpdatesAgainstGroups()
        {
            GetUpdateEntries(Ws01Sid, "WS01");
            var Permissions = Page("UpdatePermission/Index");
            // Update 1702 appears as "17-02-00-00", next to a row for the Vertrieb group with its
            // SID.
            Assert.Contains("17-02-00-00", Permissions);
            Assert.Contains($"<td>Vertrieb</td><td>{VertriebSid}</td>", Permissions);
        }

        [Fact]
        public void StylesheetBundleJoinsItsFiles()
        {
            var Bundle = Send(HttpMethod.Get, "Content/css");
            Assert.Equal("text/css", Bundle.Content.Headers.ContentType.MediaType);
            Assert.Equal(File.ReadAllText(Path.Combine(Root, "Priletra.update.web", "Content", "site.css")).Trim(), Text(Bundle).Trim());
            Assert.Equal(Text(Bundle).Trim(), Text(Send(HttpMethod.Get, "Content/site.css", User: "admin")).Trim());
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "Priletra.update.service.exe.config").StatusCode);
        }

        [Fact]
        public void ActionErrorsComeAsJsonOrXml()
        {
            // A Modus 0 query with non-numeric text fails with a FormatException. The error comes
            // as JSON by default and as XML when the request accepts application/xml. A text/plain
            // body gets 404.
            var Json = Send(HttpMethod.Post, "Query/Query", new { Bezeichnung = "Falsch", Modus = 0, Query = "abc" }, User: "admin");
            Assert.Equal(HttpStatusCode.InternalServerError, Json.StatusCode);
            Assert.Equal("System.FormatException", (string)ServiceFixture.Json(Json)["ExceptionType"]);
            var Xml = Send(HttpMethod.Post, "Query/Query", new { Bezeichnung = "Falsch", Modus = 0, Query = "abc" }, User: "admin", Accept: "application/xml");
            Assert.Contains("<ExceptionType>System.FormatException</ExceptionType>", Text(Xml));
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Post, "Query/Query", User: "admin", Content: "Office").StatusCode);
        }
    }
}
