/*
 * Sits between workstation clients and an upstream update service. It tells clients which
 * properties to report, stores what they report for each workstation, and fetches the matching
 * update list from upstream. That list is filtered by installed versions, mode and directory-group
 * permissions, and its download links are rewritten to point back at this controller. Clients get
 * the query list from GetAllowedWorkstationProperties or the GET GetUpdateEntries, post their
 * answers to SendAnswer or the POST GetUpdateEntries, and then fetch files through GetUpdate,
 * while PreGetUpdate only fills the cache. Upstream entries are copied into the Updates table,
 * whose local ID is what the rewritten links carry. Cached files get one UpdateCache row that acts
 * as a download claim: the request that inserted it downloads and verifies the file with the
 * nested Crc32 class, and other requests poll until that row is marked downloaded or removed.
 */
using log4net;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using Priletra.update.data;
using Priletra.update.data.Models;
using Priletra.update.service.Model;
using Priletra.update.web.Controllers;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.UI;
using System.Xml.Linq;
using static Priletra.update.data.Models.UpdatePermission;
using ContentDispositionHeaderValue = System.Net.Http.Headers.ContentDispositionHeaderValue;
using MediaTypeHeaderValue = System.Net.Http.Headers.MediaTypeHeaderValue;
using UpdateQuery = Priletra.update.data.Models.UpdateQuery;

namespace Priletra.update.service.Controller
{
    public class InstallationController : ApiController
    {
        /// <summary>
        /// Base address of the upstream update service, read from the InternalUpdateServerUrl app
        /// setting on every access. A built-in default is used only when the key is absent; an
        /// empty configured value is used as it stands.
        /// </summary>
        private string InternalUpdateServerUrl => System.Configuration.ConfigurationManager.AppSettings["InternalUpdateServerUrl"] ?? "https://updates.vendor.example/installation";
        /// <summary>
        /// Upstream endpoint that both update-list actions post to, built by plain string
        /// concatenation on every access.
        /// </summary>
        private string GetUpdateEntriesUrl => InternalUpdateServerUrl + "/GetUpdateEntries/";
        /// <summary>
        /// Shared logger; because it is static, the static helpers use it as well.
        /// </summary>
        internal static ILog Log = LogManager.GetLogger("InstallationController");

        /// <summary>
        /// One reported workstation property. It comes from the JSON body of the POST
        /// GetUpdateEntries or is parsed from the encoded text in SendAnswer, and SendAnswer also
        /// serializes it back to JSON as the body it forwards upstream.
        /// </summary>
        public class WorkstationPropertyInfo
        {
            /// <summary>
            /// ID of the query this answers, matched against the IDs handed out by
            /// GetAllowedWorkstationQuery, including the SID and internal computer-name entries.
            /// </summary>
            public int Id;
            /// <summary>
            /// Single letter captured by AnswerRegEx (a, e or n in either case); it is not
            /// interpreted here and travels upstream with the rest of the object.
            /// </summary>
            public string Type;
            /// <summary>
            /// Answer text, trimmed when SendAnswer parses it; before storage it may be split and
            /// reformatted by the query's filter.
            /// </summary>
            public string Info;
        }

        /// <summary>
        /// Anonymous GET that gives clients the list of properties to collect; the parameterless
        /// GetUpdateEntries returns the same list.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        public Model.UpdateQuery[] GetAllowedWorkstationProperties()
        {
            Log.Info("Client request GetAllowedWorkstationProperties: " +
                              Request.RequestUri.OriginalString);

            // Also seeds the query table with the standard queries when that table is empty, so
            // the first call may write to the database.
            var answer = GetAllowedWorkstationQuery();

            Log.Info("Client request successful (200)");
            return answer.ToArray();
        }

        /// <summary>
        /// Anonymous POST. Products and versions arrive as parallel arrays in the query string and
        /// workstation properties as a JSON body. It records the workstation, asks upstream for
        /// updates, copies them into the local table and returns those the caller may install, each
        /// with a link to GetUpdate.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        public UpdateEntry[] GetUpdateEntries([FromUri] string[] Version, [FromUri] string[] Product,
            [FromUri] int Mode, [FromBody] WorkstationPropertyInfo[] WorkstationInfos)
        {
            // Both identifiers come from the reported properties, not from the connection. If the
            // client omitted them they are null, and a null SID skips both the workstation record
            // and the group lookup.
            var workstationName = WorkstationInfos.Where(X => X.Id == (int)UpdateQuery.StdQueries.ComputerNameIntern).Select(X => X.Info).FirstOrDefault();
            var SID = WorkstationInfos.Where(X => X.Id == (int)UpdateQuery.StdQueries.SID).Select(X => X.Info).FirstOrDefault();

            Log.Info(
                $"Workstation request: {workstationName} - {SID}");

            // Runs before the upstream call and catches its own errors, so a failure to record the
            // workstation does not stop the update list.
            UpdateWorkstationInfos(SID, workstationName, WorkstationInfos);

            try
            {
                using (var client = new WebClient())
                {
                    // Mode values above 3 are forwarded as given; 3 and everything below it,
                    // negatives included, are sent upstream as 3, and filtering by the caller's
                    // own Mode happens locally further down. For example, Mode=2 sends 3 and
                    // Mode=5 sends 5.
                    client.QueryString.Add("Mode", Mode > 3 ? Mode.ToString() : "3");

                    // Version is indexed alongside Product, so it needs at least as many elements;
                    // each pair is passed upstream as Product[i] and Version[i].
                    for (var idx = 0; idx < Product.Length; idx++)
                    {
                        client.QueryString.Add($"Product[{idx}]", Product[idx]);
                        client.QueryString.Add($"Version[{idx}]", Version[idx]);
                    }

                    client.Encoding = System.Text.Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.Headers[HttpRequestHeader.Accept] = "application/json";

                    // This action posts an empty JSON array as the body, so only the query string
                    // carries information upstream. The reply is a JSON array of entries, turned
                    // into a list so that rejected entries can be removed.
                    var answer = JsonConvert
                        .DeserializeObject<UpdateEntry[]>(
                            client
                                .UploadString(GetUpdateEntriesUrl, "POST", "[]")).ToList();

                    // With no entries the database is not touched and an empty array is returned.
                    if (answer.Any())
                    {
                        // Derives this service's download endpoint from the current request: the
                        // action name is replaced by GetUpdate and the query string is cut off, so
                        // .../Installation/GetUpdateEntries?Mode=3 becomes
                        // .../Installation/GetUpdate.
                        var downloadBaseUrl = Request.RequestUri.AbsoluteUri.Replace("GetUpdateEntries", "GetUpdate");
                        if (downloadBaseUrl.IndexOf("?", StringComparison.Ordinal) >= 0)
                        {
                            downloadBaseUrl = downloadBaseUrl.Substring(0,
                                downloadBaseUrl.IndexOf("?", StringComparison.Ordinal));
                        }

                        using (var db = Context.NewContext())
                        {
                            // Inputs shared by the permission queries: the upstream IDs plus -1,
                            // the caller's group SIDs found transitively in the directory, and the
                            // global default. That default is taken from the row with no update
                            // and an empty GroupSID, and is Allowed when that row does not exist.
                            var permissionQuery = new
                            {
                                UpdateIDs = answer.Select(X => X.ID).Concat(new[] { -1 }).ToArray(),
                                groups = !string.IsNullOrWhiteSpace(SID)
                                    ? GetGroups(SID)
                                    : new string[0],
                                StandardPermission = db.UpdatePermissions
                                                        .Where(X => X.BaseUpdateID == null && X.GroupSID == "")
                                                        .Select(X => X.Permission)
                                                        .DefaultIfEmpty(PermissionToUpdate.Allowed)
                                                        .FirstOrDefault(),
                            };

                            // Resolves one permission per update from the rows for these updates
                            // that apply to everyone (empty GroupSID) or to one of the caller's
                            // groups. A zero permission first falls back to the update-independent
                            // row with the same GroupSID, and then to this update's everyone-row.
                            // Candidates are ranked by the Forced bit, then group-specific before
                            // general, then the two low bits, and the first one wins. Std maps to
                            // the global default.
                            var permissionsPerUpdate = db.UpdatePermissions
                                .Where(X =>
                                    X.BaseUpdateID != null &&
                                    permissionQuery.UpdateIDs.Contains(X.BaseUpdateID.Value) &&
                                    (X.GroupSID == "" || permissionQuery.groups.Contains(X.GroupSID)))
                                .Select(X => new
                                {
                                    BaseUpdateID = X.BaseUpdateID.Value,
                                    GroupSID = X.GroupSID,
                                    Permission = (int)X.Permission == 0
                                        ? db.UpdatePermissions
                                            .Where(Y => Y.BaseUpdateID == null && Y.GroupSID == X.GroupSID && (int)Y.Permission != 0)
                                            .Select(Y => Y.Permission)
                                            .DefaultIfEmpty(PermissionToUpdate.Std)
                                            .FirstOrDefault()
                                        : X.Permission
                                })
                                .Select(X => new
                                {
                                    X.BaseUpdateID,
                                    X.GroupSID,
                                    IstGruppenBerechtigung = X.GroupSID != "" && (int)X.Permission != 0,
                                    Permission = (int)X.Permission == 0
                                        ? db.UpdatePermissions
                                            .Where(Y => Y.BaseUpdateID != null && Y.BaseUpdateID.Value == X.BaseUpdateID && Y.GroupSID == "" && (int)Y.Permission != 0)
                                            .Select(Y => Y.Permission)
                                            .DefaultIfEmpty(PermissionToUpdate.Std)
                                            .FirstOrDefault()
                                        : X.Permission
                                })
                                .AsEnumerable()
                                .GroupBy(X => X.BaseUpdateID)
                                .ToDictionary(G => G.Key, G =>
                                    G
                                        .OrderByDescending(X => X.Permission & PermissionToUpdate.Forced)
                                        .ThenByDescending(X => X.IstGruppenBerechtigung)
                                        .ThenByDescending(X => (int)X.Permission & 3)
                                        .Select(X => X.Permission == PermissionToUpdate.Std ? permissionQuery.StandardPermission : X.Permission)
                                        .DefaultIfEmpty(permissionQuery.StandardPermission)
                                        .FirstOrDefault());

                            // Iterates over a copy so that entries can be removed from answer
                            // inside the loop.
                            foreach (var Update in answer.ToArray())
                            {
                                // Finds the local copy by upstream ID; its own ID is what the
                                // rewritten link carries.
                                var file = db.Updates.FirstOrDefault(X => X.BaseUpdateID == Update.ID);
                                // Updates with no matching permission row get the global default.
                                // Example of the ranking: an everyone-row with Allowed and a group
                                // row with Allowed|Forced resolve to Allowed|Forced because the
                                // Forced bit sorts first; if neither has Forced, the group row
                                // wins.
                                var permission = permissionsPerUpdate.ContainsKey(Update.ID) ? permissionsPerUpdate[Update.ID] : permissionQuery.StandardPermission;

                                // First time this upstream update is seen: insert a local row
                                // built from the entry's fields.
                                if (file == null)
                                {
                                    var newFile = new Update
                                    {
                                        BaseUpdateID = Update.ID,
                                        DownloadURL = Update.URL,
                                        DownloadURL2 = Update.URL2,
                                        Version = Update.Version,
                                        CRC = Update.CRC,
                                        Size = Update.Größe,
                                        Bezeichnung = Update.Bezeichnung,
                                        Modus = (int)Update.UpdateMode,
                                        Priorität = (int)Update.Priorität,
                                        Product = Update.Product
                                    };

                                    db.Updates.Add(newFile);
                                    db.SaveChanges();

                                    // Re-reads by upstream ID after saving. If the row returned is
                                    // not the one just added, another row for the same update
                                    // exists, so the new one is deleted and the existing row is
                                    // used for the link.
                                    file = db.Updates.FirstOrDefault(X => X.BaseUpdateID == Update.ID);
                                    if (file.ID != newFile.ID)
                                    {
                                        db.Updates.Remove(newFile);
                                        db.SaveChanges();
                                    }
                                }
                                else if (((file.CRC ?? 0) != (Update.CRC ?? 0)
                                         || (file.Size ?? -1) != (Update.Größe ?? -1)
                                         || file.Modus != (int)Update.UpdateMode
                                         || file.Priorität != (int)Update.Priorität
                                         || (file.DownloadURL ?? string.Empty) != (Update.URL ?? string.Empty)
                                         || (file.DownloadURL2 ?? string.Empty) != (Update.URL2 ?? string.Empty)
                                         || (file.Product ?? string.Empty) != (Update.Product ?? string.Empty)
                                         || (file.Version ?? string.Empty) != (Update.Version ?? string.Empty)
                                         || (file.Bezeichnung ?? string.Empty) != (Update.Bezeichnung ?? string.Empty)))
                                {
                                    // Reached when any copied field differs from upstream. Nulls
                                    // are normalized before comparing (CRC to 0, size to -1,
                                    // strings to empty), so a null and its default count as equal;
                                    // all fields are then overwritten in one save.
                                    file.CRC = Update.CRC;
                                    file.Size = Update.Größe;
                                    file.Modus = (int)Update.UpdateMode;
                                    file.Priorität = (int)Update.Priorität;
                                    file.DownloadURL = Update.URL;
                                    file.DownloadURL2 = Update.URL2;
                                    file.Product = Update.Product;
                                    file.Version = Update.Version;
                                    file.Bezeichnung = Update.Bezeichnung;
                                    db.SaveChanges();
                                }

                                // Entries whose resolved permission lacks the Allowed bit are
                                // dropped, whatever the mode.
                                if ((permission & PermissionToUpdate.Allowed) > 0)
                                {
                                    // Kept when the entry's mode does not exceed the caller's
                                    // Mode, or when Forced overrides that; for example, an entry
                                    // with mode 3 and Mode=2 is dropped unless it is Forced.
                                    if (((int)Update.UpdateMode <= Mode) ||
                                        ((permission & PermissionToUpdate.Forced) > 0))
                                    {
                                        // Forced entries are handed out with Force mode, whatever
                                        // upstream sent.
                                        if ((permission & PermissionToUpdate.Forced) > 0) Update.UpdateMode = UpdateEntry.AutoUpdateMode.Force;

                                        // Points the client at this service. ID is the local row
                                        // ID and Ext is the original URL's extension including its
                                        // dot, so local ID 17 and a URL ending in setup.msi give
                                        // ?ID=17&Ext=.msi.
                                        Update.URL = downloadBaseUrl +
                                                       string.Format("?ID={0}&Ext={1}",
                                                       file.ID, file.DownloadURL.Substring(file.DownloadURL.LastIndexOf('.')));
                                        // The alternate upstream URL is withheld so the client
                                        // downloads only through GetUpdate.
                                        Update.URL2 = null;
                                    }
                                    else
                                    {
                                        answer.Remove(Update);
                                    }
                                }
                                else
                                {
                                    answer.Remove(Update);
                                }
                            }
                        }
                    }

                    // Returns the entries that passed the filters, with their links rewritten.
                    return answer.ToArray();
                }
            }
            catch (Exception EXC)
            {
                // Failures from upstream, JSON parsing or the database are logged under the
                // SendAnswer label and rethrown as a generic exception that keeps the original as
                // its inner exception.
                Log.Error("SendAnswer: Exception occurred", EXC);

                throw new Exception("Internal Server Error", EXC);
            }
        }

        /// <summary>
        /// GET overload of GetUpdateEntries that returns the property query list, the same as
        /// GetAllowedWorkstationProperties; Web API chooses between the two overloads by HTTP
        /// method.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        public IEnumerable<Model.UpdateQuery> GetUpdateEntries()
        {
            Log.Info("Client request UpdateEntries: " +
                              Request.RequestUri.OriginalString);

            var answer = GetAllowedWorkstationQuery();

            Log.Info("Client request successful (200)");
            return answer.ToArray();
        }

        /// <summary>
        /// Builds the query list. SID and internal computer name come first, with their enum values
        /// as IDs, followed by the stored queries that are registry queries or whose Query text is
        /// a non-negative integer.
        /// </summary>
        private static List<Model.UpdateQuery> GetAllowedWorkstationQuery()
        {
            var answer = new List<Model.UpdateQuery>()
            {
                new Model.UpdateQuery(UpdateQuery.StdQueries.SID) {ID = (int)UpdateQuery.StdQueries.SID},
                new Model.UpdateQuery(UpdateQuery.StdQueries.ComputerNameIntern) {ID = (int)UpdateQuery.StdQueries.ComputerNameIntern}
            };

            using (var db = Context.NewContext())
            {
                // Seeds the table with the standard queries on first use; once any row exists
                // nothing is added, so deleted standard queries are not restored.
                if (!db.UpdateQueries.Any())
                {
                    foreach (var StdQuery in WorkstationQueriesController.StdQueries)
                    {
                        db.UpdateQueries.Add(new UpdateQuery(StdQuery));
                    }

                    db.SaveChanges();
                }


                foreach (var element in db.UpdateQueries.ToArray())
                {
                    // Non-registry queries must hold an integer in Query, because Convert.ToInt32
                    // throws for other text and that fails the whole request. Negative values are
                    // left out: Query "-1" is skipped and "4" is kept.
                    if (element.Modus == UpdateQuery.QueryModus.RegQuery ||
                        System.Convert.ToInt32(element.Query) >= 0)
                    {
                        answer.Add(new Model.UpdateQuery()
                        {
                            ID = element.ID,
                            Modus = element.Modus,
                            Query = element.Query,
                        });
                    }
                }
            }
            return answer;
        }

        /// <summary>
        /// Collects the SIDs of every group the given SID belongs to, directly or through nesting,
        /// by binding to the object by SID and following its memberof values recursively. The same
        /// list is passed down the recursion and returned. A SID already in the list is not
        /// expanded again, which keeps group cycles from looping.
        /// </summary>
        private IEnumerable<string> GetGroups(string Sid, List<string> LGroups = null)
        {
            if (LGroups == null)
            {
                LGroups = new List<string>();
            }

            // The bind path is built from the SID text the client reported.
            using var Entry = new DirectoryEntry("LDAP://<SID=" + Sid + ">");
            // Each memberof value is the distinguished name of a direct group; slashes in it are
            // escaped to \/ before building the path, because the ADsPath format uses / as a
            // separator.
            foreach (string path in Entry.Properties["memberof"])
            {
                using DirectoryEntry Group = new DirectoryEntry("LDAP://" + path.Replace("/", "\\/"));

                // Errors for a single group, such as a failed bind or a missing objectSid, are
                // logged and that group is skipped, so the result can be partial.
                try
                {
                    Group.RefreshCache();
                    // objectSid is read as the binary SID and converted to its string form, which
                    // is the form GroupSID is compared in.
                    var GroupSid = new SecurityIdentifier((byte[])Group.Properties["objectSid"].Value, 0).Value;
                    if (!LGroups.Contains(GroupSid))
                    {
                        LGroups.Add(GroupSid);
                        // Recurses only for newly found groups, so each group is expanded once.
                        GetGroups(GroupSid, LGroups);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Error while binding to path : " + path, ex);
                }
            }

            return LGroups;
        }

        /// <summary>
        /// Anonymous POST. The body holds the encoded answers and the query string carries Mode and
        /// the Product[i]/Version[i] pairs. It records the workstation, forwards the answers
        /// upstream and drops updates already installed, then copies, permission-checks and
        /// mode-filters the rest like the POST GetUpdateEntries.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        public async Task<IEnumerable<UpdateEntry>> SendAnswer()
        {
            Log.Info("Client request query answer: " + Request.RequestUri.OriginalString);

            var Parameters = await Request.Content.ReadAsStringAsync();

            // The body is Base64 with its two parts swapped: the text from index part onward is
            // put first. For a body of length 8, part is 4, so ABCDEFGH is read as EFGHABCD before
            // decoding.
            var part = (Parameters.Length + 1) / 2;
            var decodedBytes = Convert.FromBase64String(Parameters.Substring(part) +
                                                        Parameters.Substring(0, Parameters.Length - part));
            // The decoded bytes are read as UTF-16 little-endian text.
            string decodedParameters = Encoding.Unicode.GetString(decodedBytes);

            // Each line of the form Answer[ID]: followed by a letter and text becomes one
            // property, and lines that do not match are ignored. Results are sorted by ID. For
            // example, "Answer[5]: e 1024 MB" gives Id 5, Type e and Info "1024 MB" after
            // trimming.
            WorkstationPropertyInfo[] info = AnswerRegEx.Matches(decodedParameters).OfType<Match>().Where(X => X.Success).Select(
                    (Match Match) => new WorkstationPropertyInfo
                    {
                        Id = int.Parse(Match.Groups["ID"].Value),
                        Type = Match.Groups["Type"].Value,
                        Info = Match.Groups["Answer"].Value.Trim()
                    })
                .OrderBy(X => X.Id).ToArray();

            // If an ID repeats, the first SID and the first computer name in input order are used,
            // because the sort keeps equal IDs in order.
            var workstationName = info.Where(X => X.Id == (int)UpdateQuery.StdQueries.ComputerNameIntern).Select(X => X.Info).FirstOrDefault();
            string SID = info.Where(X => X.Id == (int)UpdateQuery.StdQueries.SID).Select(X => X.Info).FirstOrDefault();

            Log.Info(
                $"Workstation request: {workstationName} - {SID}");

            UpdateWorkstationInfos(SID, workstationName, info);

            try
            {
                using (var client = new WebClient())
                {
                    var Collection = HttpUtility.ParseQueryString(Request.RequestUri.Query);

                    // A missing Mode or Mode=0 is treated as 2. Any other value must parse as an
                    // integer, otherwise Convert throws and the request ends in the catch below.
                    UpdateEntry.AutoUpdateMode Mode =
                        (UpdateEntry.AutoUpdateMode)(((Collection["Mode"] == null) || (Collection["Mode"] == "0")) ?
                            2 : Convert.ToInt32(Collection["Mode"]));

                    // As in the POST GetUpdateEntries, values above 3 are forwarded as written and
                    // everything else is sent as 3.
                    client.QueryString.Add("Mode", (int)Mode > 3 ? Collection["Mode"] : "3");

                    var versionInfo = new List<(string Product, System.Version Version)>();

                    // Reads pairs until the first index whose Product is missing or blank, so
                    // indexes must run without gaps from 0. Each Version must parse as a
                    // System.Version, otherwise the request fails with the wrapped exception. The
                    // parsed pairs are passed to RemoveInstalled.
                    for (int idx = 0; !string.IsNullOrWhiteSpace(Collection[$"Product[{idx}]"]); idx++)
                    {
                        client.QueryString.Add($"Product[{idx}]", Collection[$"Product[{idx}]"]);
                        client.QueryString.Add($"Version[{idx}]", Collection[$"Version[{idx}]"]);
                        versionInfo.Add((Collection[$"Product[{idx}]"], new System.Version(Collection[$"Version[{idx}]"])));
                    }

                    client.Encoding = System.Text.Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.Headers[HttpRequestHeader.Accept] = "application/json";

                    // Unlike the POST GetUpdateEntries, this action sends the parsed properties
                    // upstream as the JSON body.
                    var requestContent = JsonConvert.SerializeObject(info);
                    var responseContent = client.UploadString(GetUpdateEntriesUrl, "POST", requestContent);

                    var answer = JsonConvert.DeserializeObject<UpdateEntry[]>(responseContent).ToList();

                    // Filters by installed version before any permission lookup, so removed
                    // entries never reach the local Updates table.
                    RemoveInstalled(answer, versionInfo);

                    if (answer.Any())
                    {
                        // Same link derivation, replacing SendAnswer with GetUpdate in the request
                        // URI.
                        var downloadBaseUrl = Request.RequestUri.AbsoluteUri.Replace("SendAnswer", "GetUpdate");
                        if (downloadBaseUrl.IndexOf("?", StringComparison.Ordinal) >= 0)
                        {
                            downloadBaseUrl = downloadBaseUrl.Substring(0,
                                downloadBaseUrl.IndexOf("?", StringComparison.Ordinal));
                        }

                        using (var db = Context.NewContext())
                        {
                            // Same permission inputs as the POST GetUpdateEntries: upstream IDs,
                            // transitive group SIDs and the global default, which is Allowed when
                            // unset.
                            var permissionQuery = new
                            {
                                UpdateIDs = answer.Select(X => X.ID).Concat(new[] { -1 }).ToArray(),
                                groups = !string.IsNullOrWhiteSpace(SID)
                                    ? GetGroups(SID)
                                    : new string[0],
                                StandardPermission = db.UpdatePermissions
                                                        .Where(X => X.BaseUpdateID == null && X.GroupSID == "")
                                                        .Select(X => X.Permission)
                                                        .DefaultIfEmpty(PermissionToUpdate.Allowed)
                                                        .FirstOrDefault(),
                            };

                            // Same resolution as in GetUpdateEntries. A zero permission falls back
                            // to the group's default row and then to the update's everyone-row,
                            // and the Forced bit, group specificity and the two low bits decide
                            // the winner.
                            var permissionsPerUpdate = db.UpdatePermissions
                                .Where(X =>
                                    X.BaseUpdateID != null &&
                                    permissionQuery.UpdateIDs.Contains(X.BaseUpdateID.Value) &&
                                    (X.GroupSID == "" || permissionQuery.groups.Contains(X.GroupSID)))
                                .Select(X => new
                                {
                                    BaseUpdateID = X.BaseUpdateID.Value,
                                    GroupSID = X.GroupSID,
                                    Permission = (int)X.Permission == 0
                                        ? db.UpdatePermissions
                                            .Where(Y => Y.BaseUpdateID == null && Y.GroupSID == X.GroupSID && (int)Y.Permission != 0)
                                            .Select(Y => Y.Permission)
                                            .DefaultIfEmpty(PermissionToUpdate.Std)
                                            .FirstOrDefault()
                                        : X.Permission
                                })
                                .Select(X => new
                                {
                                    X.BaseUpdateID,
                                    X.GroupSID,
                                    IstGruppenBerechtigung = X.GroupSID != "" && (int)X.Permission != 0,
                                    Permission = (int)X.Permission == 0
                                        ? db.UpdatePermissions
                                            .Where(Y => Y.BaseUpdateID != null && Y.BaseUpdateID.Value == X.BaseUpdateID && Y.GroupSID == "" && (int)Y.Permission != 0)
                                            .Select(Y => Y.Permission)
                                            .DefaultIfEmpty(PermissionToUpdate.Std)
                                            .FirstOrDefault()
                                        : X.Permission
                                })
                                .AsEnumerable()
                                .GroupBy(X => X.BaseUpdateID)
                                .ToDictionary(G => G.Key, G =>
                                    G
                                        .OrderByDescending(X => X.Permission & PermissionToUpdate.Forced)
                                        .ThenByDescending(X => X.IstGruppenBerechtigung)
                                        .ThenByDescending(X => (int)X.Permission & 3)
                                        .Select(X => X.Permission == PermissionToUpdate.Std ? permissionQuery.StandardPermission : X.Permission)
                                        .DefaultIfEmpty(permissionQuery.StandardPermission)
                                        .FirstOrDefault());

                            // Loops over a copy; copying and filtering match the synchronous
                            // version, but saves are awaited here.
                            foreach (var Update in answer.ToArray())
                            {
                                var file = db.Updates.FirstOrDefault(X => X.BaseUpdateID == Update.ID);
                                var permission = permissionsPerUpdate.ContainsKey(Update.ID) ? permissionsPerUpdate[Update.ID] : permissionQuery.StandardPermission;

                                if (file == null)
                                {
                                    var newFile = new Update
                                    {
                                        BaseUpdateID = Update.ID,
                                        DownloadURL = Update.URL,
                                        DownloadURL2 = Update.URL2,
                                        Version = Update.Version,
                                        CRC = Update.CRC,
                                        Size = Update.Größe,
                                        Bezeichnung = Update.Bezeichnung,
                                        Modus = (int)Update.UpdateMode,
                                        Priorität = (int)Update.Priorität,
                                        Product = Update.Product
                                    };

                                    db.Updates.Add(newFile);
                                    await db.SaveChangesAsync();

                                    file = db.Updates.FirstOrDefault(X => X.BaseUpdateID == Update.ID);
                                    // Same duplicate guard as in GetUpdateEntries: the row just
                                    // inserted is dropped when the lookup returns a different one.
                                    if (file.ID != newFile.ID)
                                    {
                                        db.Updates.Remove(newFile);
                                        await db.SaveChangesAsync();
                                    }
                                }
                                else if (((file.CRC ?? 0) != (Update.CRC ?? 0)
                                         || (file.Size ?? -1) != (Update.Größe ?? -1)
                                         || file.Modus != (int)Update.UpdateMode
                                         || file.Priorität != (int)Update.Priorität
                                         || (file.DownloadURL ?? string.Empty) != (Update.URL ?? string.Empty)
                                         || (file.DownloadURL2 ?? string.Empty) != (Update.URL2 ?? string.Empty)
                                         || (file.Product ?? string.Empty) != (Update.Product ?? string.Empty)
                                         || (file.Version ?? string.Empty) != (Update.Version ?? string.Empty)
                                         || (file.Bezeichnung ?? string.Empty) != (Update.Bezeichnung ?? string.Empty)))
                                {
                                    // Re-syncs the copied fields that changed, with nulls compared
                                    // as 0, -1 or empty.
                                    file.CRC = Update.CRC;
                                    file.Size = Update.Größe;
                                    file.Modus = (int)Update.UpdateMode;
                                    file.Priorität = (int)Update.Priorität;
                                    file.DownloadURL = Update.URL;
                                    file.DownloadURL2 = Update.URL2;
                                    file.Product = Update.Product;
                                    file.Version = Update.Version;
                                    file.Bezeichnung = Update.Bezeichnung;
                                    await db.SaveChangesAsync();
                                }

                                if ((permission & PermissionToUpdate.Allowed) > 0)
                                {
                                    // Compares the enum values directly. Mode here is the
                                    // defaulted value from the query string, so when Mode is
                                    // absent, entries up to mode 2 are kept even though 3 was sent
                                    // upstream.
                                    if ((Update.UpdateMode <= Mode) ||
                                        ((permission & PermissionToUpdate.Forced) > 0))
                                    {
                                        if ((permission & PermissionToUpdate.Forced) > 0) Update.UpdateMode = UpdateEntry.AutoUpdateMode.Force;

                                        // Link to GetUpdate with the local ID and the file
                                        // extension; URL2 is cleared on the next line.
                                        Update.URL = downloadBaseUrl +
                                                       string.Format("?ID={0}&Ext={1}",
                                                       file.ID, file.DownloadURL.Substring(file.DownloadURL.LastIndexOf('.')));
                                        Update.URL2 = null;
                                    }
                                    else
                                    {
                                        answer.Remove(Update);
                                    }
                                }
                                else
                                {
                                    answer.Remove(Update);
                                }
                            }
                        }
                    }

                    // Returns the list after the removals above.
                    return answer;
                }
            }
            catch (Exception EXC)
            {
                Log.Error("SendAnswer: Exception occurred", EXC);

                throw new Exception("Internal Server Error", EXC);
            }
        }

        /// <summary>
        /// Replaces the stored profile of the workstation with the given SID. It finds or creates
        /// the workstation, deletes all its earlier info rows, then adds one row per stored answer
        /// or filter match, one per reported product version and one check timestamp. Everything is
        /// written in a single SaveChanges, so a failure keeps the old rows. Errors are logged and
        /// swallowed.
        /// </summary>
        private void UpdateWorkstationInfos(string sid, string name, WorkstationPropertyInfo[] answers)
        {
            // A null SID skips recording entirely; an empty SID is still recorded.
            if (sid != null)
            {
                try
                {
                    using (var db = Context.NewContext())
                    {
                        var Workstation = db.Workstations.FirstOrDefault(X => X.SID == sid);

                        if (Workstation == null)
                        {
                            Workstation = new Workstation
                            {
                                SID = sid,
                                Name = name
                            };

                            db.Workstations.Add(Workstation);
                        }
                        else
                        {
                            Workstation.Name = name;

                            // Old info rows are removed rather than updated, so after a successful
                            // save the stored set reflects only the latest report.
                            foreach (var item in db.WorkstationInfos.Where(X => X.WorkstationID == Workstation.ID).ToArray())
                            {
                                db.WorkstationInfos.Remove(item);
                            }
                        }

                        var UpdateQueries = db.UpdateQueries.ToArray();
                        // Answers with negative IDs are not stored. Each remaining ID must exist
                        // in UpdateQueries; otherwise First throws and the whole save is
                        // abandoned.
                        var info = answers.Where(A => A.Id >= 0).ToArray();

                        // The log line also uses First, so an unknown ID already fails here.
                        Log.Info($"Workstation info: \n{string.Join("\n- ", info.Select(A => $"{UpdateQueries.First(X => X.ID == A.Id).Name}: {A.Info}"))}");

                        foreach (var Info in info)
                        {
                            var UpdateQuery = UpdateQueries.First(X => X.ID == Info.Id);

                            // With a filter, the answer text is matched as a regular expression
                            // and each match becomes its own row; without one, the raw text is
                            // stored once with no tooltip.
                            if (!string.IsNullOrWhiteSpace(UpdateQuery.Filter))
                            {
                                // If nothing matches, no row is stored for this query.
                                foreach (Match Match in Regex.Matches(Info.Info, UpdateQuery.Filter))
                                {
                                    var Text = UpdateQuery.TextFormat;
                                    var ToolTip = UpdateQuery.ToolTipFormat;

                                    // Every group, numbered or named, replaces its {name}
                                    // placeholder. For example, the filter (?<ver>\d+\.\d+), the
                                    // text format "Version {ver}" and the answer "build 4.2" give
                                    // "Version 4.2", and {0} would give the whole match.
                                    foreach (var Group in Match.Groups.OfType<Group>())
                                    {
                                        string ReplacePattern = "{" + Group.Name + "}";

                                        Text = Text.Replace(ReplacePattern, Group.Value);
                                        ToolTip = ToolTip.Replace(ReplacePattern, Group.Value);
                                    }

                                    db.WorkstationInfos.Add(new WorkstationInfo
                                    {
                                        Name = UpdateQuery.Name,
                                        Query = UpdateQuery,
                                        Workstation = Workstation,
                                        Text = Text,
                                        ToolTip = ToolTip
                                    });
                                }

                                // Skips the unfiltered row below.
                                continue;
                            }

                            db.WorkstationInfos.Add(new WorkstationInfo
                            {
                                Name = UpdateQuery.Name,
                                Query = UpdateQuery,
                                Workstation = Workstation,
                                Text = Info.Info,
                            });
                        }

                        // Product versions are read straight from the current request's query
                        // string using the Product[i]/Version[i] keys, stopping at the first
                        // missing or blank product. Each is stored as a "Product - Version" row
                        // with the version text unparsed.
                        var Collection = HttpUtility.ParseQueryString(Request.RequestUri.Query);

                        for (int idx = 0; !string.IsNullOrWhiteSpace(Collection[$"Product[{idx}]"]); idx++)
                        {
                            db.WorkstationInfos.Add(new WorkstationInfo
                            {
                                Name = $"{Collection[$"Product[{idx}]"]} - Version",
                                Workstation = Workstation,
                                Text = Collection[$"Version[{idx}]"]
                            });
                        }

                        // Timestamp row in server local time, formatted as day.month.year
                        // hours:minutes.
                        db.WorkstationInfos.Add(new WorkstationInfo()
                        {
                            Name = "Letzte Prüfung",
                            Workstation = Workstation,
                            Text = DateTime.Now.ToString("dd.MM.yyyy HH:mm")
                        });

                        // A single save for all the additions and deletions above.
                        db.SaveChanges();

                        Log.Info($"Workstation infos saved.");
                    }
                }
                catch (Exception EXC)
                {
                    Log.Error("SendAnswer: Exception occurred", EXC);
                }
            }
        }

        /// <summary>
        /// Matches one answer: the literal Answer[, a possibly negative ID, then ]: and a space, a
        /// type letter a, e or n, then the rest of the line up to a CRLF or the end of the text.
        /// Case is ignored.
        /// </summary>
        private static readonly Regex AnswerRegEx = new Regex(@"Answer\[(?<ID>[-0-9]+)\]: (?<Type>[aen])(?<Answer>.*)($|\r\n)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Drops upstream entries for products the client already has at the same or a newer
        /// version, together with the entries listed in a dropped entry's Required IDs. Products
        /// are matched by name ignoring case, and SingleOrDefault throws if upstream returned two
        /// entries for one product. An upstream version that does not parse keeps its entry. For
        /// example, with 2.1.0 installed, an entry "2.1.0" is removed with its required entries and
        /// "2.2" stays.
        /// </summary>
        private static void RemoveInstalled(List<UpdateEntry> entries, List<(string Product, System.Version Version)> installed)
        {
            foreach (var installedItem in installed)
            {
                var update = entries.SingleOrDefault(x => string.Equals(x.Product, installedItem.Product, StringComparison.OrdinalIgnoreCase));
                if (update != null)
                {
                    if (System.Version.TryParse(update.Version, out var UpdateVersion) && UpdateVersion <= installedItem.Version)
                    {
                        entries.Remove(update);

                        if (update.Required != null)
                        {
                            // Works on a snapshot because entries changes during the removals.
                            foreach (var requiredRemove in entries.Where(x => update.Required.Contains(x.ID)).ToArray())
                            {
                                entries.Remove(requiredRemove);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Streams one URL into a file. The file is created or truncated, with no sharing, before
        /// the request is made, so a failed transfer leaves an empty or partial file; callers then
        /// judge it by existence, size and CRC.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        private async Task DownloadAsync(string DownloadUrl, string Filename)
        {
            using ( FileStream stream = new FileStream(Filename, FileMode.Create,FileAccess.Write, FileShare.None) )
            {
                using (WebClient client = new WebClient())
                {
                    // The response stream is copied to disk without loading the whole file into
                    // memory.
                    using (var webStream = await client.OpenReadTaskAsync(DownloadUrl))
                        await webStream.CopyToAsync(stream);
                }
            }
        }

        /// <summary>
        /// Anonymous GET that makes sure the file for an upstream update ID is in the disk cache,
        /// downloading it if needed. The ID query value is matched against BaseUpdateID. It reports
        /// the outcome as text instead of sending the file.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        public async Task<string> PreGetUpdate()
        {
            var Collection = HttpUtility.ParseQueryString(Request.RequestUri.Query);

            // A missing or non-integer ID falls through to "Missing ID".
            if (!string.IsNullOrWhiteSpace(Collection["ID"]) && int.TryParse(Collection["ID"], out var ID))
            {
                using (var db = Context.NewContext())
                {
                    var Update = db.Updates.FirstOrDefault(X => X.BaseUpdateID == ID);

                    // The cache row is keyed by the local row ID, not the upstream one.
                    var File = Update == null ? null : db.UpdateCache.FirstOrDefault(X => X.UpdateID == Update.ID);

                    var CachePath = db.Configs.Where(X => X.ConfigKey == Config.Configurations.CachePfad).Select(X => X.ConfigValue).FirstOrDefault();

                    // A row marked downloaded is checked again. It is discarded if the file is
                    // gone, the local row no longer exists, or a known size or CRC differs, which
                    // triggers a fresh download below.
                    if (File != null && File.IsDownloaded)
                    {
                        if (!System.IO.File.Exists(File.Filename) || Update == null || (Update.Size != null && (new FileInfo(File.Filename).Length != Update.Size)) || (Update.CRC != null && (Crc32.Instance.GetSignedCrc32(File.Filename) != Update.CRC)))
                        {
                            db.UpdateCache.Remove(File);
                            await db.SaveChangesAsync();

                            File = null;
                        }
                    }

                    if (File == null)
                    {
                        if (Update != null)
                        {
                            // Files go under the configured cache folder, or the system temp
                            // folder when none is set, in a subfolder named after the version and
                            // named after the last segment of the download URL. For example,
                            // version 1.2.0 and .../setup.exe give the cache folder, then 1.2.0,
                            // then setup.exe.
                            if (string.IsNullOrWhiteSpace(CachePath))
                            {
                                CachePath = Path.GetTempPath();
                            }

                            var FilePath = Path.Combine(CachePath, Update.Version);

                            var DownloadPath = Path.Combine(FilePath, Update.DownloadURL.Split('/').Last());

                            var newFile = new UpdateCache
                            {
                                UpdateID = Update.ID,
                                Filename = DownloadPath,
                                Version = Update.Version
                            };

                            // Inserting the cache row is the claim to download. It is saved before
                            // any transfer, so concurrent requests find it with IsDownloaded false
                            // and wait.
                            db.UpdateCache.Add(newFile);
                            await db.SaveChangesAsync();

                            // If the row returned is not the one just added, another request holds
                            // the claim: ours is deleted and the code below waits on theirs.
                            File = db.UpdateCache.FirstOrDefault(X => X.UpdateID == Update.ID);
                            if (File != null)
                            {
                                if (File.ID != newFile.ID)
                                {
                                    db.UpdateCache.Remove(newFile);
                                    await db.SaveChangesAsync();
                                }
                                else
                                {
                                    try
                                    {
                                        var TargetPath = Path.GetDirectoryName(File.Filename);
                                        if (TargetPath != null && !Directory.Exists(TargetPath))
                                        {
                                            Directory.CreateDirectory(TargetPath);
                                        }

                                        // A file left over from an earlier attempt is reused when
                                        // it exists and any known size and CRC match, which skips
                                        // the download.
                                        bool AlreadyPresent = System.IO.File.Exists(File.Filename) &&
                                            (Update.Size == null ||
                                             new FileInfo(File.Filename).Length == Update.Size) &&
                                            (Update.CRC == null ||
                                             Crc32.Instance.GetSignedCrc32(File.Filename) == Update.CRC);

                                        if (!AlreadyPresent)
                                        {
                                            // With no alternate URL, a failure propagates. With
                                            // one, a failure on the first URL is logged and the
                                            // alternate is tried once.
                                            if (string.IsNullOrWhiteSpace(Update.DownloadURL2))
                                            {
                                                await DownloadAsync(Update.DownloadURL, File.Filename);
                                            }
                                            else
                                            {
                                                bool Downloaded = false;

                                                try
                                                {
                                                    await DownloadAsync(Update.DownloadURL, File.Filename);

                                                    Downloaded = true;
                                                }
                                                catch (Exception EXC)
                                                {
                                                    Log.Error($"GetUpdate: Exception occurred while downloading '{File.Filename}' from '{Update.DownloadURL}'", EXC);
                                                }

                                                if (!Downloaded)
                                                {
                                                    await DownloadAsync(Update.DownloadURL2, File.Filename);
                                                }
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        // Runs even when the download threw. A file that passes
                                        // the checks marks the row downloaded; otherwise the row
                                        // is deleted so that waiters stop and a later call can try
                                        // again. When Size and CRC are both null, the file
                                        // existing is enough.
                                        if (System.IO.File.Exists(File.Filename) &&
                                            (Update.Size == null ||
                                             new FileInfo(File.Filename).Length == Update.Size) &&
                                            (Update.CRC == null ||
                                             Crc32.Instance.GetSignedCrc32(File.Filename) == Update.CRC))
                                        {
                                            File.IsDownloaded = true;
                                        }
                                        else
                                        {
                                            db.UpdateCache.Remove(File);
                                        }

                                        await db.SaveChangesAsync();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // No local row exists for this upstream ID.
                            return "Invalid ID";
                        }
                    }

                    if (File != null)
                    {
                        if (!File.IsDownloaded)
                        {
                            // Polls every 500 ms until the claiming request either marks the row
                            // downloaded or deletes it.
                            while (db.UpdateCache.Any(X => X.ID == File.ID && X.IsDownloaded == false))
                            {
                                await Task.Delay(500);
                            }

                            // A row that still exists and is marked downloaded means success; a
                            // deleted row means the other request's file failed verification.
                            File.IsDownloaded = db.UpdateCache.Any(X => X.ID == File.ID && X.IsDownloaded);
                        }

                        if (File.IsDownloaded)
                        {
                            return "Download Finished";
                        }
                        else
                        {
                            // Reached when verification removed the row, either in this request or
                            // in the one being waited on.
                            return "Download Canceled";
                        }
                    }
                }
            }
            // Also returned when no cache row was found after the insert.
            return "Missing ID";
        }

        /// <summary>
        /// Anonymous GET behind the links handed out by the update-list actions. ID is the local
        /// row ID, and the cached file is streamed back. If needed, the file is downloaded into the
        /// cache first, using the same claim, verify and wait scheme as PreGetUpdate.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        public async Task<HttpResponseMessage> GetUpdate(int ID, string Ext)
        {
            Log.Info($"Client request for Update: {Request.RequestUri.OriginalString}");

            // IDs of zero or below go straight to the not-found exception at the end.
            if (ID > 0)
            {
                using (var db = Context.NewContext())
                {
                    var Update = db.Updates.FirstOrDefault(X => X.ID == ID);

                    // Here the cache row is looked up with the same local ID as the Updates row.
                    var File = db.UpdateCache.FirstOrDefault(X => X.UpdateID == ID);

                    var CachePath = db.Configs.Where(X => X.ConfigKey == Config.Configurations.CachePfad).Select(X => X.ConfigValue).FirstOrDefault();

                    if (File != null && File.IsDownloaded)
                    {
                        // Same check as in PreGetUpdate; a stale row is removed and the file is
                        // fetched again.
                        if (!System.IO.File.Exists(File.Filename) || Update == null || (Update.Size != null && (new FileInfo(File.Filename).Length != Update.Size)) || (Update.CRC != null && (new Crc32().GetSignedCrc32(File.Filename) != Update.CRC)))
                        {
                            db.UpdateCache.Remove(File);
                            await db.SaveChangesAsync();

                            File = null;
                        }
                    }

                    if (File == null)
                    {
                        if (Update != null)
                        {
                            if (string.IsNullOrWhiteSpace(CachePath))
                            {
                                CachePath = Path.GetTempPath();
                            }

                            var FilePath = Path.Combine(CachePath, Update.Version);

                            var DownloadPath = Path.Combine(FilePath, Update.DownloadURL.Split('/').Last());

                            var newFile = new UpdateCache
                            {
                                UpdateID = Update.ID,
                                Filename = DownloadPath,
                                Version = Update.Version
                            };

                            db.UpdateCache.Add(newFile);
                            // Saving the row first makes it the download claim that other requests
                            // wait on.
                            await db.SaveChangesAsync();

                            File = db.UpdateCache.FirstOrDefault(X => X.UpdateID == ID);
                            if (File != null)
                            {
                                if (File.ID != newFile.ID)
                                {
                                    db.UpdateCache.Remove(newFile);
                                    await db.SaveChangesAsync();
                                }
                                else
                                {
                                    try
                                    {
                                        var TargetPath = Path.GetDirectoryName(File.Filename);
                                        if (TargetPath != null && !Directory.Exists(TargetPath))
                                        {
                                            Directory.CreateDirectory(TargetPath);
                                        }

                                        // Unlike PreGetUpdate, a file already on disk is not
                                        // reused here; the download overwrites it.
                                        if (string.IsNullOrWhiteSpace(Update.DownloadURL2))
                                        {
                                            Log.Info($"Server-Start downloading: {Update.DownloadURL}/{File.Filename}");
                                            await DownloadAsync(Update.DownloadURL, File.Filename);
                                            Log.Info($"Download successful: {Update.DownloadURL}/{File.Filename}");
                                        }
                                        else
                                        {
                                            bool Downloaded = false;

                                            try
                                            {
                                                Log.Info($"Server-Start downloading: {Update.DownloadURL}/{File.Filename}");
                                                await DownloadAsync(Update.DownloadURL, File.Filename);
                                                Log.Info($"Download successful: {Update.DownloadURL}/{File.Filename}");

                                                Downloaded = true;
                                            }
                                            catch (Exception EXC)
                                            {
                                                Log.Error($"GetUpdate: Exception occurred while downloading '{File.Filename}' from '{Update.DownloadURL}'", EXC);
                                            }

                                            if (!Downloaded)
                                            {
                                                Log.Info($"Server-Start downloading alternate url: {Update.DownloadURL2}/{File.Filename}");
                                                await DownloadAsync(Update.DownloadURL2, File.Filename);
                                                Log.Info($"Download successful: {Update.DownloadURL2}/{File.Filename}");
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        if (System.IO.File.Exists(File.Filename) &&
                                            (Update.Size == null ||
                                             new FileInfo(File.Filename).Length == Update.Size) &&
                                            (Update.CRC == null ||
                                             Crc32.Instance.GetSignedCrc32(File.Filename) == Update.CRC))
                                        {
                                            File.IsDownloaded = true;
                                        }
                                        else
                                        {
                                            db.UpdateCache.Remove(File);
                                        }

                                        await db.SaveChangesAsync();
                                    }
                                }
                            }
                        }
                        else
                        {
                            Log.Error($"GetUpdate: Update with ID {ID} not found");
                            // No local row exists for this ID; callers get an exception instead of
                            // a status text.
                            throw new ArgumentException($"Update with ID {ID} not found.");
                        }
                    }

                    if (File != null)
                    {
                        if (!File.IsDownloaded)
                        {
                            Log.Info("Server waiting for download.");

                            // Same 500 ms polling on the claiming request's row.
                            while (db.UpdateCache.Any(X => X.ID == File.ID && X.IsDownloaded == false))
                            {
                                await Task.Delay(500);
                            }

                            File.IsDownloaded = db.UpdateCache.Any(X => X.ID == File.ID && X.IsDownloaded);
                        }

                        if (File.IsDownloaded)
                        {
                            // The file is opened read-only with read sharing so that several
                            // clients can stream it at once; the stream is handed to the response
                            // content and read in 1 MiB chunks.
                            var filestream = new System.IO.FileStream(File.Filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);

                            HttpResponseMessage message = new HttpResponseMessage(HttpStatusCode.OK)
                            {
                                Content = new StreamContent(filestream, 1048576)
                            };
                            message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                            message.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                            {
                                FileName = System.IO.Path.GetFileName(File.Filename)
                            };
                            // The length is taken from the file on disk, which the checks above
                            // compared with Size when Size is known.
                            message.Content.Headers.ContentLength = new FileInfo(File.Filename).Length;

                            Log.Info($"Server response (200): {Path.GetFileName(File.Filename)} ({File.Version})");

                            return message;
                        }
                    }
                }
            }

            Log.Error($"GetUpdate: Update ID {ID} not found or download corrupt");
            // Reached for ID zero or below, or when the cached file still was not marked
            // downloaded after waiting.
            throw new ArgumentException($"Update ID {ID} not found or download corrupt");
        }

        /// <summary>
        /// Table-driven CRC-32 over files or streams, used to compare cached downloads with the CRC
        /// stored for each update; those comparisons use GetSignedCrc32.
        /// </summary>
        public class Crc32
        {
            /// <summary>
            /// Shared lookup table of 256 entries, filled by the constructor the first time an
            /// instance is created.
            /// </summary>
            static uint[] _Crc32Table;

            // The Buffer size for the file read.
            const int BUFFER_SIZE = 1024;

            /// <summary>
            /// Returns the CRC32 hash of the file as a long value
            /// </summary>
            /// <param name="Filename">The full filepath for the file that will 
            /// have it's CRC32 hash calculated</param>
            /// <returns>Hash result</returns>
            public long GetLongCrc32(string Filename)
            {
                return GetCrc32(Filename);
            }
            /// <summary>
            /// Data Base uses Int data structures; this function converts 
            /// GetCrc32 uint to a signed int; this allows the use of int in the DB
            /// </summary>
            /// <param name="Filename">The full filepath for the file that will 
            /// have it's CRC32 hash calculated</param>
            /// <returns>Hash result</returns>
            public int GetSignedCrc32(string Filename)
            {
                // The cast keeps the bits unchanged, so results of 0x80000000 and above become
                // negative; for example, 0xFFFFFFFF gives -1.
                return (int)GetCrc32(Filename);
            }

            /// <summary>
            /// This is a wrapper function around the uint GetCrc32 function for opening the file
            /// and getting a simple 32 bit unsigned integer value.
            /// </summary>
            /// <param name="Filename">String holding the absolute filepath and filename to run the 
            /// CRC 32 calculation on</param>
            /// <returns>UInt32 Hash result</returns>
            public uint GetCrc32(String Filename)
            {
                uint Hash;
                //now open the file
                using (FileStream MyFileStream = new FileStream(Filename, System.IO.FileMode.Open,
                    FileAccess.Read, FileShare.Read, 8192))
                {
                    // Reads the file from its start through the stream overload.
                    Hash = GetCrc32(MyFileStream);
                    MyFileStream.Close();
                }
                return Hash;
            }


            /// <summary>
            /// Returns the CRC32 value of the stream as a long value
            /// </summary>
            /// <param name="Stream">The stream that we need to get a 
            /// CRC32/FCS value for</param>
            /// <returns>The unsigned Int32 CRC32 value</returns>
            public long GetLongCrc32(Stream Stream)
            {
                return GetCrc32(Stream);
            }
            /// <summary>
            /// The DB needs an Int and not a UINT from the stream get.  Overload for 
            /// GetLongCrc32(string)
            /// </summary>
            /// <param name="Stream">The stream that we need to get a 
            /// CRC32/FCS value for</param>
            /// <returns>The signed Int32 CRC32 value</returns>
            public int GetSignedCrc32(Stream Stream)
            {
                return (int)GetCrc32(Stream);
            }



            /// <summary>
            /// Calculate a 32 bit Cyclic Redundancy Check (CRC) using the
            /// same polynomial as PKZip and WinZip etc.
            /// </summary>
            /// <param name="Stream">Input stream of bytes to be checksummed.
            /// It is the receiver's responsibility to close the stream.</param>
            /// <returns>The CRC-32 of the Stream of data</returns>
            public uint GetCrc32(Stream Stream)
            {
                uint crc32Result;
                // The register starts with all bits set and is complemented at the end, the
                // standard CRC-32 presets; the well-known check input 123456789 gives CBF43926
                // hex.
                crc32Result = 0xFFFFFFFF;
                byte[] buffer = new byte[BUFFER_SIZE + 1];
                int readSize = BUFFER_SIZE;

                int bytesRead = 1;
                while (bytesRead > 0)
                {
                    // Reads until Read returns 0; a short read processes only the bytes actually
                    // read.
                    bytesRead = Stream.Read(buffer, 0, readSize);
                    uint lookupIndex;
                    for (int i = 0; i < bytesRead; i++)
                    {
                        // One byte per step: the low byte of the register XOR the input byte
                        // selects the table entry, and the register is shifted right by 8 and
                        // XORed with that entry.
                        lookupIndex = (crc32Result & 0xFF) ^ buffer[i];
                        crc32Result = (crc32Result >> 8) ^ _Crc32Table[lookupIndex];
                    }
                }

                if (Stream.CanSeek)
                {
                    // Seekable streams are rewound so the caller can read them again; non-seekable
                    // streams are left at their end.
                    Stream.Position = 0;
                }

                return ~crc32Result;
            }


            /// <summary>
            /// Base Constructor for forcing the static CRC32 Hash Table to instantiate.
            /// </summary>
            public Crc32()
            {
                // Builds the table once; later constructions find it filled and skip the work.
                if (_Crc32Table == null || _Crc32Table.Length == 0)
                {
                    //-DO NOT CHANGE - CRC32 polynomial specifications and presets -
                    UInt32 polynomial = 0xedb88320;

                    _Crc32Table = new UInt32[256];
                    for (uint i = 0; i < 256; i++)
                    {
                        uint entry = i;
                        // Each entry is the CRC of its index byte: eight right shifts, XORing in
                        // the reflected polynomial whenever the bit shifted out is 1.
                        for (int j = 0; j < 8; j++)
                        {
                            if ((entry & 1) > 0)
                                entry = (entry >> 1) ^ polynomial;
                            else
                                entry = entry >> 1;
                        }
                        _Crc32Table[i] = entry;
                    }
                }
            }

            /// <summary>
            /// Shared instance; creating it in the static initializer also fills the table before
            /// any caller uses Instance.
            /// </summary>
            public static Crc32 Instance = new Crc32();


        }
    }
}
