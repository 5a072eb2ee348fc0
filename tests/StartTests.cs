/*
 * Checks the running service end to end and one class in process. The checks cover the anonymous
 * property list, Basic authentication on admin pages, WaitingThread's start and stop sequence, and
 * data that must persist across two database contexts opened directly through Context.NewContext.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Priletra.update.data;
using Priletra.update.data.Models;
using Priletra.update.service;
using Xunit;
using static Priletra.update.tests.ServiceFixture;

namespace Priletra.update.tests
{
    [Collection("Service")]
    public class StartTests
    {
        [Fact]
        public void ConsoleStartAnswersAnonymousClient()
        {
            var Response = Send(HttpMethod.Get, "GetAllowedWorkstationProperties");

            Assert.Equal(HttpStatusCode.OK, Response.StatusCode);
            var Queries = (JArray)Json(Response);
            // The first two entries are the -1 and -2 queries, followed by the 13 standard queries
            // 0 through 12 in order.
            Assert.Equal(new[] { "-1", "-2" }, Queries.Take(2).Select(X => (string)Field(X, "Query")));
            Assert.Equal(Enumerable.Range(0, 13).Select(X => X.ToString()), Queries.Skip(2).Select(X => (string)Field(X, "Query")));
        }

        [Fact]
        public void WaitingThreadStopsRightAfterStartAndStartsAgainAfterAStopUnderWay()
        {
            var Starts = 0;
            // Each run of the delegate sleeps one second before counting. With three StartThread
            // calls below, the test expects exactly three finished runs, including after a stop
            // right after a start and after a start during a pending stop.
            var Server = new WaitingThread(() =>
            {
                Thread.Sleep(1000);
                Interlocked.Increment(ref Starts);
                return new MemoryStream();
            });
            // The 30 s limit turns a deadlock between StartThread and StopThread into a failed
            // assertion instead of a hung run.
            Assert.True(Task.Run(() =>
            {
                Server.StartThread();
                Server.StopThread();
                Server.StartThread();
                var Stop = Task.Run(() => Server.StopThread());
                // The 300 ms pause lets the background StopThread get under way while the delegate
                // is still inside its one-second sleep.
                Thread.Sleep(300);
                Server.StartThread();
                Stop.Wait();
                Server.StopThread();
            }).Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal(3, Starts);
        }

        [Fact]
        public void AdminActionsNeedDirectoryUserInRole()
        {
            var Anonymous = Send(HttpMethod.Get, "App/Index");
            Assert.Equal(HttpStatusCode.Unauthorized, Anonymous.StatusCode);
            Assert.Contains("Basic", Anonymous.Headers.WwwAuthenticate.ToString());
            // A wrong password is rejected with 401, just like a request with no header at all.
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "App/Index", User: "admin", Password: "falsch").StatusCode);
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, "App/Index", User: "admin").StatusCode);
        }

        [Fact]
        public void DatabaseKeepsConfigAcrossContexts()
        {
            using (var Db = Context.NewContext())
            {
                // The table names are read from SQLite's sqlite_master catalog, and Subset still
                // allows further tables.
                var Tables = Db.Database.SqlQuery<string>("SELECT name FROM sqlite_master WHERE type = 'table'").ToArray();
                Assert.Subset(new System.Collections.Generic.HashSet<string>(Tables), new System.Collections.Generic.HashSet<string> { "Configs", "Updates", "UpdateCache", "UpdateQueries", "UpdatePermissions", "Workstations", "WorkstationInfos", "Values" });
                // The test removes its row at the end, so Values stays empty for other tests using
                // the same database.
                Assert.Equal(0, Db.Values.Count());
                Db.Values.Add(new Value { Name = "Probe" });
                Db.SaveChanges();
            }
            using (var Db = Context.NewContext())
            {
                Assert.Equal("Probe", Db.Values.Single().Name);
                Assert.True(Db.Configs.Any(X => X.ConfigKey == Config.Configurations.CachePfad));
                Db.Values.RemoveRange(Db.Values);
                Db.SaveChanges();
            }
        }
    }
}
