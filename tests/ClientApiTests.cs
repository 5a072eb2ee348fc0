/*
 * Checks the client endpoints of the running service: update listings for a workstation, group
 * permissions and forced updates, the encoded SendAnswer request, and file downloads through the
 * update cache. The tests share one ServiceFixture and its statically imported helpers. The
 * permission test removes every permission it set, so later tests start without any.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Priletra.update.data;
using Priletra.update.data.Models;
using Xunit;
using static Priletra.update.tests.ServiceFixture;

namespace Priletra.update.tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another; these tests need that because they
    /// change the same service and database.
    /// </summary>
    [Collection("Service")]
    public class ClientApiTests
    {
        private readonly ServiceFixture Fixture;

        public ClientApiTests(ServiceFixture Fixture)
        {
            this.Fixture = Fixture;
        }

        /// <summary>
        /// Null when the list has no entry with that ID.
        /// </summary>
        private static JToken Entry(JArray Entries, int Id) => Entries.FirstOrDefault(X => (int)Field(X, "ID") == Id);

        [Fact]
        public void OldGetUpdateEntriesPathListsTheQueries()
        {
            Assert.Equal(Text(Send(HttpMethod.Get, "Installation/GetAllowedWorkstationProperties")), Text(Send(HttpMethod.Get, "GetUpdateEntries/")));
        }

        [Fact]
        public void GetUpdateEntriesStoresWorkstationAndLinksDownloads()
        {
            var Entries = GetUpdateEntries(Ws01Sid, "WS01");

            // WS01 is offered updates 1702 and 2301, both linked to Installation/GetUpdate on the
            // main address with the .msi extension.
            Assert.Equal(new[] { 1702, 2301 }, Entries.Select(X => (int)Field(X, "ID")).OrderBy(X => X));
            Assert.All(Entries, X => Assert.StartsWith(Address + "Installation/GetUpdate?ID=", (string)Field(X, "URL")));
            Assert.All(Entries, X => Assert.EndsWith("&Ext=.msi", (string)Field(X, "URL")));
            using (var Db = Context.NewContext())
            {
                var Workstation = Db.Workstations.Include("Infos").Single(X => X.SID == Ws01Sid);
                Assert.Equal("WS01", Workstation.Name);
                Assert.Contains(Workstation.Infos, X => X.Name == "Computername" && X.Text == "WS01");
                Assert.Contains(Workstation.Infos, X => X.Name == "Priletra.addin - Version" && X.Text == "2.0.0.0");
            }
            // Mode 2 narrows the answer to 1702 alone.
            Assert.Equal(new[] { 1702 }, GetUpdateEntries(Ws01Sid, "WS01", Mode: 2).Select(X => (int)Field(X, "ID")));
        }

        [Fact]
        public void PermissionsGroupBeatsGeneralAndForcedComesFirst()
        {
            // Stores WS01 first, as a listing does in the test above, before any permission is
            // set.
            GetUpdateEntries(Ws01Sid, "WS01");
            try
            {
                // With an empty Sid the call answers false. For the group, only the second of two
                // identical calls is checked, and it answers true.
                Assert.False((bool)Json(Send(HttpMethod.Put, "Permission/SetPermission/2301?Sid=", User: "admin")));
                Send(HttpMethod.Put, "Permission/SetPermission/2301?Sid=" + VertriebSid, User: "admin");
                Assert.True((bool)Json(Send(HttpMethod.Put, "Permission/SetPermission/2301?Sid=" + VertriebSid, User: "admin")));
                Assert.True((bool)Json(Send(HttpMethod.Post, "Permission/ToggleForce/1702?Sid=" + VertriebSid, User: "admin")));

                // With these permissions and mode 1, WS01 gets nothing. WS02 gets 1702 with
                // UpdateMode 90 but not 2301, and it gets 2301 again when no mode is sent.
                var Ws01 = GetUpdateEntries(Ws01Sid, "WS01", Mode: 1);
                Assert.Empty(Ws01);
                var Ws02 = GetUpdateEntries(Ws02Sid, "WS02", Mode: 1);
                Assert.Equal(90, (int)Field(Entry(Ws02, 1702), "UpdateMode"));
                Assert.Null(Entry(Ws02, 2301));
                Assert.NotNull(Entry(GetUpdateEntries(Ws02Sid, "WS02"), 2301));

                // A standard permission with an empty Sid answers false, and WS01 then gets no
                // updates at all.
                Assert.False((bool)Json(Send(HttpMethod.Put, "Permission/StdPermission?Sid=", User: "admin")));
                Assert.Empty(GetUpdateEntries(Ws01Sid, "WS01"));
            }
            finally
            {
                // Removing all permissions restores the state the other tests run against.
                using (var Db = Context.NewContext())
                {
                    Db.UpdatePermissions.RemoveRange(Db.UpdatePermissions);
                    Db.SaveChanges();
                }
            }
        }

        private static JArray SendAnswer(string Query, string Sid, string Name)
        {
            // The body is UTF-16 text of two answer lines, SID and name each prefixed with "a". It
            // is Base64-encoded and then rotated by half, so an encoding "ABCDEFGH" is sent as
            // "EFGHABCD".
            var Answer = Convert.ToBase64String(Encoding.Unicode.GetBytes($"Answer[-1]: a{Sid}\r\nAnswer[-2]: a{Name}\r\n"));
            var Scrambled = Answer.Substring(Answer.Length / 2) + Answer.Substring(0, Answer.Length / 2);
            var Response = Send(HttpMethod.Post, "SendAnswer?Mode=3&" + Query, Content: Scrambled);
            Assert.Equal(HttpStatusCode.OK, Response.StatusCode);
            return (JArray)Json(Response);
        }

        [Fact]
        public void SendAnswerDropsInstalledUpdateAndWhatItRequires()
        {
            // Older installed versions get both updates, linked to GetUpdate without the
            // Installation prefix.
            var Older = SendAnswer("Product[0]=Priletra.life&Version[0]=17.1.0.0&Product[1]=Priletra.addin&Version[1]=2.0.0.0", Ws01Sid, "WS01");
            Assert.Equal(new[] { 1702, 2301 }, Older.Select(X => (int)Field(X, "ID")).OrderBy(X => X));
            Assert.StartsWith(Address + "GetUpdate?ID=", (string)Field(Older[0], "URL"));

            Assert.Empty(SendAnswer("Product[0]=Priletra.life&Version[0]=17.2.0.0&Product[1]=Priletra.addin&Version[1]=2.0.0.0", Ws01Sid, "WS01"));
            Assert.Equal(new[] { 1702 }, SendAnswer("Product[0]=Priletra.life&Version[0]=17.1.0.0&Product[1]=Priletra.addin&Version[1]=2.3.0.0", Ws01Sid, "WS01").Select(X => (int)Field(X, "ID")));
        }

        [Fact]
        public void PreGetUpdateAndGetUpdateServeTheCheckedFile()
        {
            // The link is taken before the restart and used at the end of the test.
            var Url = (string)Field(Entry(GetUpdateEntries(Ws01Sid, "WS01"), 1702), "URL");
            var Original = File.ReadAllBytes(Path.Combine(Root, "stubs", "UpdateServer", "files", "Priletra.life_17.2.0.0.msi"));
            using (var Db = Context.NewContext())
            {
                var Update = Db.Updates.First(X => X.BaseUpdateID == 1702);
                Db.UpdateCache.Add(new UpdateCache { UpdateID = Update.ID, Filename = Path.Combine(Fixture.CachePath, "17.2.0.0", "Priletra.life_17.2.0.0.msi"), Version = Update.Version });
                Db.SaveChanges();
            }
            // Restarting runs LoadConfiguration, which deletes cache entries whose IsDownloaded is
            // false before PreGetUpdate is called.
            Fixture.RestartService();

            // After "Download Finished", the cached file must equal the original bytes from the
            // stub update server. Unknown and missing IDs answer with messages instead.
            Assert.Equal("Download Finished", (string)Json(Send(HttpMethod.Get, "PreGetUpdate?ID=1702")));
            Assert.Equal(Original, File.ReadAllBytes(Path.Combine(Fixture.CachePath, "17.2.0.0", "Priletra.life_17.2.0.0.msi")));
            Assert.Equal("Invalid ID", (string)Json(Send(HttpMethod.Get, "PreGetUpdate?ID=999")));
            Assert.Equal("Missing ID", (string)Json(Send(HttpMethod.Get, "PreGetUpdate")));

            // The saved link is made relative by cutting off Address. An unknown numeric ID gives
            // 500, and a non-numeric one gives 404.
            Assert.Equal(Original, Send(HttpMethod.Get, Url.Substring(Address.Length)).Content.ReadAsByteArrayAsync().Result);
            Assert.Equal(HttpStatusCode.InternalServerError, Send(HttpMethod.Get, "Installation/GetUpdate?ID=99999&Ext=.msi").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, "Installation/GetUpdate?ID=abc&Ext=.msi").StatusCode);
        }
    }
}
