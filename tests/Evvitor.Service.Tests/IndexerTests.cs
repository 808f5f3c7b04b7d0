/*
 * Drives the Evrolix indexer service end to end. A shared fixture hosts the service, links one
 * sample tenant through a token-created event and waits until its six documents are indexed and no
 * crawl runs. The tests then post events or call the crawl endpoints and check three things: the
 * config store keyed by tenant, the crawl-state list, and the documents found by searching the
 * Evrolix server at EvrolixUrl. Several tests first plant a document that no data backs, to show
 * that a crawl deletes it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using Evvitor.Service.Core.ConfigStore.SqlServer;
using Evvitor.Service.Evrolix;
using Evvitor.Service.Evrolix.Crawler;
using Evvitor.Service.Evrolix.EvvitorConnection;
using Evvitor.Service.EvrolixApi;
using Xunit;

namespace Evvitor.Service.Tests
{
    /// <summary>
    /// One indexer host for the tests of the class; the sample tenant of the Evvitor stand-in is
    /// linked once by its token-created event.
    /// </summary>
    public sealed class IndexerHost : IDisposable
    {
        /// <summary>
        /// A random tenant gets RuntimeTenantDoesNotMatchTenantFromLinking in the refusal test, so
        /// this GUID must be the one the Evvitor server's data serves.
        /// </summary>
        public static readonly Guid Tenant = Guid.Parse("8f6c3a52-6c1e-4d59-9a3e-2f4b7d0c1a01");
        public static readonly string ExternalSystemId = "4c0b9d0e-7a55-4a8e-b1f2-6f3e2d1c0b01";

        /// <summary>
        /// Lazy makes linking run once per fixture, and only when a test first reads Linked; its
        /// default mode lets just one thread run the factory.
        /// </summary>
        private readonly Lazy<HttpResponseMessage> _linked;

        public IndexerHost()
        {
            Server = StandIns.Host<Startup>("Evvitor.Service.Evrolix");
            Client = Server.CreateClient();
            var settings = StandIns.Settings("Evvitor.Service.Evrolix");
            Store = new SqlServerConfigStore(settings.GetValue<string>("ConfigStoreConnection"), settings.GetValue<string>("ConfigStoreTableName"));
            _linked = new Lazy<HttpResponseMessage>(() =>
            {
                var response = Post("systemTokenCreated", TokenCreated(Tenant, StandIns.EvvitorUrl, ExternalSystemId));
                // Waits for the six documents of the first crawl and then for the crawl to end, so
                // tests start from a finished index.
                WaitUntil(() => IndexerTests.Documents(Tenant).Count == 6);
                WaitUntilIdle();
                return response;
            });
        }

        public HttpClient Client { get; }

        public TestServer Server { get; }

        public SqlServerConfigStore Store { get; }

        /// <summary>
        /// Points all three Evrolix URLs at EvrolixUrl and sets the element-type filter to Manual
        /// and the attribute-type filter to name, description and attachments.
        /// </summary>
        public static object CustomAttributes(string externalSystemId, string evrolixTenant = "public", string licenceKey = "licence-of-the-tenant") => Events.Attributes(
            ("id", externalSystemId),
            ("customFilterElementType", new[] { "Manual" }),
            ("customFilterAttributeType", new[] { "name", "description", "attachments" }),
            ("customEvrolixIndexUrl", StandIns.EvrolixUrl),
            ("customEvrolixSearchUrl", StandIns.EvrolixUrl),
            ("customEvrolixConverterUrl", StandIns.EvrolixUrl),
            ("customEvrolixLicensekey", licenceKey),
            ("customEvrolixTenant", evrolixTenant));

        /// <summary>
        /// A null externalSystemId gets a fresh GUID, so only the sample tenant stores
        /// ExternalSystemId and FindByValue on it yields one key; a null licenceKey gives a link
        /// whose custom attributes fail to parse.
        /// </summary>
        public static object TokenCreated(Guid tenant, string evvitorUrl, string externalSystemId = null, string licenceKey = "licence-of-the-tenant") => new
        {
            storage = new { id = tenant },
            authorizationToken = new { attributes = Events.Attributes(("url", evvitorUrl), ("token", StandIns.EvvitorToken), ("role", "Viewer")) },
            externalSystem = new { attributes = CustomAttributes(externalSystemId ?? Guid.NewGuid().ToString(), licenceKey: licenceKey) },
        };

        public HttpResponseMessage Linked => _linked.Value;

        public void Dispose() => Server.Dispose();

        public HttpResponseMessage Post(string eventType, object data) => Client.PostAsync("/", Events.Event(eventType, data)).Result;

        /// <summary>
        /// Parses GET /crawl, an array with one entry per known tenant.
        /// </summary>
        public JArray CrawlState() => JArray.Parse(Client.GetStringAsync("/crawl").Result);

        /// <summary>
        /// Polls every 100 ms up to 600 times, about 60 seconds, and on timeout returns without
        /// error, leaving the caller's assertions to fail.
        /// </summary>
        public static void WaitUntil(Func<bool> condition)
        {
            for (var i = 0; i < 600 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Idle means no crawl-state entry has a state containing Running.
        /// </summary>
        public void WaitUntilIdle() => WaitUntil(() => !CrawlState().Any(x => ((string)x["state"]).Contains("Running")));
    }

    [Collection("stand-ins")]
    public class IndexerTests : IClassFixture<IndexerHost>
    {
        /// <summary>
        /// Container ids of the two manuals; the linked-file documents carry PumpManual as their
        /// container.
        /// </summary>
        private static readonly Guid PumpManual = Guid.Parse("1b2e0c4d-0001-4a7e-9b10-000000000001");
        private static readonly Guid ValveManual = Guid.Parse("1b2e0c4d-0002-4a7e-9b10-000000000002");

        private readonly IndexerHost _host;

        public IndexerTests(IndexerHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Asks the Evrolix server for everything of the tenant, capped at 100 results, well above
        /// the six the tests expect.
        /// </summary>
        internal static List<EvrolixDocument> Documents(Guid tenant) =>
            EvrolixApiService.GetEvroLixSearchApi(StandIns.EvrolixUrl, "licence-of-the-tenant", null)
                .SearchDocumentAsync(new Body.Search(new EvrolixSearchQuery(tenant, EvrolixSearchQueryScopes.None) { ResultListSize = 100 })).Result.Documents;

        /// <summary>
        /// Indexes a document with random ids in the given container that no Evvitor data backs,
        /// and returns its id so a test can check a crawl removed it.
        /// </summary>
        private static string IndexStaleDocument(Guid container)
        {
            var stale = new MappedEvrolixDocument(IndexerHost.Tenant, Guid.NewGuid(), Guid.NewGuid(), container, 1033);
            EvrolixApiService.GetEvroLixIndexerApi(StandIns.EvrolixUrl, "licence-of-the-tenant", null).IndexDocumentAsync(new Body.Documents(stale).ToString()).Wait();
            return stale.Id;
        }

        /// <summary>
        /// Joins multi-valued fields with |; a missing field gives null, which the full-crawl test
        /// uses to tell element documents from linked-file ones.
        /// </summary>
        private static string Field(EvrolixDocument document, string name) => document.Fields.TryGetValue(name, out var values) ? string.Join("|", values) : null;

        [Fact]
        public void RootAnswersItsBanner()
        {
            Assert.StartsWith("Evrolix Indexer ", _host.Client.GetStringAsync("/").Result);
        }

        [Fact]
        public void TokenCreatedStoresTheConnectionAndCrawls()
        {
            // Reading Linked performs the link if no earlier test did.
            Assert.Equal(HttpStatusCode.Accepted, _host.Linked.StatusCode);
            // Connection settings sit under keys of the form {tenant}.Name.
            Assert.Equal(StandIns.EvvitorUrl, _host.Store.GetAsync($"{IndexerHost.Tenant}.EvvitorUrl").Result);
            Assert.Equal(StandIns.EvvitorToken, _host.Store.GetAsync($"{IndexerHost.Tenant}.ApiToken").Result);
            Assert.Equal("Viewer", _host.Store.GetAsync($"{IndexerHost.Tenant}.Role").Result);
            Assert.Contains("customEvrolixLicensekey", _host.Store.GetAsync($"{IndexerHost.Tenant}.CustomAttributes").Result);
            // The external system id is stored as a value, so it can be looked up back to its
            // tenant key.
            Assert.Equal(new[] { $"{IndexerHost.Tenant}.ExternalSystemId" }, _host.Store.FindByValueAsync(IndexerHost.ExternalSystemId).Result);
            Assert.Equal(6, Documents(IndexerHost.Tenant).Count);
        }

        [Fact]
        public void FullCrawlIndexesReleasedVersionsPerDataCultureAndDeletesObsoleteDocuments()
        {
            Assert.Equal(HttpStatusCode.Accepted, _host.Linked.StatusCode);
            // A random container keeps the stale document apart from the real manuals.
            var stale = IndexStaleDocument(Guid.NewGuid());

            // The start answers 200 before the crawl ends, so the test polls until the stale
            // document is gone and then until the crawl is idle.
            Assert.Equal(HttpStatusCode.OK, _host.Client.GetAsync($"/crawl/start/{IndexerHost.Tenant}").Result.StatusCode);
            IndexerHost.WaitUntil(() => Documents(IndexerHost.Tenant).All(x => x.Id != stale));
            _host.WaitUntilIdle();

            var documents = Documents(IndexerHost.Tenant);
            Assert.DoesNotContain(documents, x => x.Id == stale);
            // Element documents have no _raw.originLink; their ids are tenant, element GUID and
            // culture number, and those GUIDs (ending a1, a2) differ from the container ids
            // PumpManual and ValveManual.
            var elements = documents.Where(x => Field(x, "_raw.originLink") == null).ToList();
            Assert.Equal(
                new[] { $"{IndexerHost.Tenant}.1b2e0c4d-0001-4a7e-9b10-0000000000a1.1031", $"{IndexerHost.Tenant}.1b2e0c4d-0001-4a7e-9b10-0000000000a1.1033",
                        $"{IndexerHost.Tenant}.1b2e0c4d-0002-4a7e-9b10-0000000000a2.1031", $"{IndexerHost.Tenant}.1b2e0c4d-0002-4a7e-9b10-0000000000a2.1033" },
                elements.Select(x => x.Id).OrderBy(x => x));
            // The pump manual's culture-1031 document carries its name both as name and as body.
            var pumpGerman = elements.Single(x => x.Id.EndsWith("a1.1031"));
            Assert.Equal("Pumpenhandbuch", Field(pumpGerman, "_str.evvitor.name"));
            Assert.Equal("Pumpenhandbuch", Field(pumpGerman, "_str.body"));
            Assert.Equal("Wie die Kreiselpumpe gewartet wird.", Field(pumpGerman, "_str.evvitor.description"));
            // Descriptions differ per culture, and the 1033 text keeps a plain &.
            Assert.Equal("How to maintain the centrifugal pump & its seals.", Field(elements.Single(x => x.Id.EndsWith("a1.1033")), "_str.evvitor.description"));
            Assert.Equal("Check the gate valve monthly.", Field(elements.Single(x => x.Id.EndsWith("a2.1031")), "_str.evvitor.description"));

            // Two documents carry the attached file's link and text, both with the pump manual as
            // container; with the four element documents they make the six.
            var linked = documents.Where(x => Field(x, "_raw.originLink") != null).ToList();
            Assert.Equal(2, linked.Count);
            Assert.All(linked, x => Assert.Equal("http://127.0.0.1:5310/files/pump-manual.txt", Field(x, "_raw.originLink")));
            Assert.All(linked, x => Assert.Contains("impeller", Field(x, "_str.body")));
            Assert.All(linked, x => Assert.Equal(PumpManual.ToString(), Field(x, "_raw.containerId")));
        }

        /// <summary>
        /// Crawler for the concurrency test: each entry into OnEnteredCrawlData is counted and then
        /// held until Release is set or 10 seconds pass.
        /// </summary>
        private sealed class CountingCrawler : CrawlerBase
        {
            /// <summary>
            /// Static, so every instance the factory builds shares one gate and one count.
            /// </summary>
            public static readonly ManualResetEventSlim Release = new ManualResetEventSlim();
            public static int Entered;

            public CountingCrawler(EvvitorConnectionState state) : base(state)
            {
            }

            public override bool OnEnteredCrawlData(EvvitorConnectionState state)
            {
                // Interlocked, because both starts may reach this at the same moment.
                Interlocked.Increment(ref Entered);
                Release.Wait(10_000);
                return false;
            }
        }

        [Fact]
        public void TwoCrawlStartsAtOnceCrawlOnce()
        {
            Assert.Equal(HttpStatusCode.Accepted, _host.Linked.StatusCode);
            // Each factory call waits here, up to 10 seconds, until both starts have arrived, so
            // both are inside TryStartBulkCrawlAsync together before either crawler runs.
            using var bothInFactory = new Barrier(2);
            var crawlers = new CrawlersService(StandIns.Settings("Evvitor.Service.Evrolix"), _host.Store, null, (state, _) =>
            {
                bothInFactory.SignalAndWait(10_000);
                return new CountingCrawler(state);
            }, () => new EvrolixSettings());

            // Two parallel starts for the same tenant on a service built outside the host.
            var starts = new[] { Task.Run(() => crawlers.TryStartBulkCrawlAsync(IndexerHost.Tenant)), Task.Run(() => crawlers.TryStartBulkCrawlAsync(IndexerHost.Tenant)) };
            // The refused start ends while the other crawl is still held in OnEnteredCrawlData.
            Task.WaitAny(starts, 5_000);
            // Frees the held crawl so the accepted start can finish; Release stays set afterwards.
            CountingCrawler.Release.Set();
            Task.WaitAll(starts);

            // Only one of the two crawlers entered the crawl.
            Assert.Equal(1, CountingCrawler.Entered);
        }

        [Fact]
        public void CrawlEndsWhenTheIndexerRefusesToDeleteObsoleteDocuments()
        {
            Assert.Equal(HttpStatusCode.Accepted, _host.Linked.StatusCode);
            // Real indexer API at EvrolixUrl, used to plant the stale document and to remove it at
            // the end.
            var evrolix = EvrolixApiService.GetEvroLixIndexerApi(StandIns.EvrolixUrl, "licence-of-the-tenant", null);
            var stale = new MappedEvrolixDocument(IndexerHost.Tenant, Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), 1033);
            evrolix.IndexDocumentRestrictedAsync(new Body.Documents(stale)).Wait();
            Assert.Contains(Documents(IndexerHost.Tenant), x => x.Id == stale.Id);

            // Built from the config store for the sample tenant, outside the hosted service.
            var state = new EvvitorConnectionState(_host.Store, IndexerHost.Tenant, () => new EvrolixSettings(), null, null);
            state.RecallGetTenantInfoAsync().Wait();
            // The Evvitor stand-in answers every indexer call, the deletes too, with 404.
            var refusing = EvrolixApiService.GetEvroLixIndexerApi(StandIns.EvvitorUrl, "licence-of-the-tenant", null);
            // The indexer sends every call, deletes included, to the refusing URL; the crawl must
            // still finish and report true rather than hang or throw.
            var crawl = Task.Run(() => new EvrolixIndexer(state, refusing, null, null, null).CrawlDataAsync(new ConcurrentDictionary<Guid, Task>()));

            // Result is read only after the task completed within 60 seconds.
            Assert.True(crawl.Wait(60_000) && crawl.Result);
            // The delete never reached the real indexer, so the stale document is still there.
            Assert.Contains(Documents(IndexerHost.Tenant), x => x.Id == stale.Id);
            // Removes it so the tenant's document count is six again for other tests.
            evrolix.DeleteDocumentAsync(new Body.DocumentIds(stale)).Wait();
        }

        [Fact]
        public void CrawlStateListsTheKnownTenants()
        {
            Assert.Equal(HttpStatusCode.Accepted, _host.Linked.StatusCode);

            // Single fails if the tenant is missing or listed twice.
            var state = _host.CrawlState().Single(x => (string)x["tenant"] == IndexerHost.Tenant.ToString());

            Assert.Equal(StandIns.EvvitorUrl, (string)state["evvitorUrl"]);
            Assert.Equal("Plant documentation", (string)state["tenantDescription"]);
            Assert.Equal("en-US", (string)state["defaultCulture"]);
            // Compares with the local display name of Europe/Berlin, so the expectation follows
            // the machine's zone names.
            Assert.Equal(TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin").DisplayName, (string)state["timeZone"]);
            Assert.Equal("Idle", (string)state["state"]);
            // The API token is left out of the crawl state.
            Assert.Null(state["apiToken"]);
        }

        [Fact]
        public void CrawlIsRefusedForAnInvalidConnectionOrAnotherTenantOrNoLicenceKeyAndForNoGuid()
        {
            var badUrl = Guid.NewGuid();
            var otherTenant = Guid.NewGuid();
            var noLicenceKey = Guid.NewGuid();
            // Every link is accepted with 202 even when it is unusable; the problems show up later
            // as errors in the crawl state.
            Assert.Equal(HttpStatusCode.Accepted, _host.Post("systemTokenCreated", IndexerHost.TokenCreated(noLicenceKey, StandIns.EvvitorUrl, licenceKey: null)).StatusCode);
            Assert.Equal(HttpStatusCode.Accepted, _host.Post("systemTokenCreated", IndexerHost.TokenCreated(badUrl, "not-a-url")).StatusCode);
            Assert.Equal(HttpStatusCode.Accepted, _host.Post("systemTokenCreated", IndexerHost.TokenCreated(otherTenant, StandIns.EvvitorUrl)).StatusCode);
            // Joins the tenant's error entries with spaces so Contains can look for one error
            // name.
            string Errors(Guid tenant) => string.Join(" ", _host.CrawlState().Single(x => (string)x["tenant"] == tenant.ToString())["errors"]);
            // Only the tenant mismatch is polled for; the other two errors are asserted right
            // after, without a wait.
            IndexerHost.WaitUntil(() => Errors(otherTenant).Contains("RuntimeTenantDoesNotMatchTenantFromLinking"));
            Assert.Contains("GivenEvvitorUrlOrApiTokenInvalid", Errors(badUrl));
            Assert.Contains("RuntimeTenantDoesNotMatchTenantFromLinking", Errors(otherTenant));
            Assert.Contains("CouldNotParseOneOrMoreCustomAttribute", Errors(noLicenceKey));
            // Nothing was indexed for the mismatched tenant.
            Assert.Empty(Documents(otherTenant));

            // /crawl/start with a non-GUID answers the crawl-state list, which must keep the
            // number of entries it had just before.
            var count = _host.CrawlState().Count;
            Assert.Equal(count, JArray.Parse(_host.Client.GetStringAsync("/crawl/start/not-a-guid").Result).Count);
        }

        [Fact]
        public void UpdatedReplacesTheCustomSettings()
        {
            Assert.Equal(HttpStatusCode.Accepted, _host.Linked.StatusCode);

            // Sends the sample's external system id with Evrolix tenant plant; the service finds
            // the linked tenant through that id.
            var response = _host.Post("systemUpdated", new { id = IndexerHost.ExternalSystemId, attributes = IndexerHost.CustomAttributes(IndexerHost.ExternalSystemId, "plant") });

            Assert.Equal(HttpStatusCode.Accepted, response.StatusCode);
            // Both the changed Evrolix tenant and the licence key sent with the update are stored
            // in the JSON object.
            var custom = JObject.Parse(_host.Store.GetAsync($"{IndexerHost.Tenant}.CustomAttributes").Result);
            Assert.Equal("plant", (string)custom["customEvrolixTenant"]);
            Assert.Equal("licence-of-the-tenant", (string)custom["customEvrolixLicensekey"]);
        }

        [Fact]
        public void UnlinkedRemovesTheConnection()
        {
            var tenant = Guid.NewGuid();
            // A fresh tenant, so unlinking leaves the shared sample tenant alone.
            _host.Post("systemTokenCreated", IndexerHost.TokenCreated(tenant, StandIns.EvvitorUrl));
            Assert.Equal(StandIns.EvvitorUrl, _host.Store.GetAsync($"{tenant}.EvvitorUrl").Result);

            Assert.Equal(HttpStatusCode.Accepted, _host.Post("systemUnlinked", new { storage = new { id = tenant } }).StatusCode);

            Assert.Null(_host.Store.GetAsync($"{tenant}.EvvitorUrl").Result);
            Assert.Null(_host.Store.GetAsync($"{tenant}.CustomAttributes").Result);
        }

        [Fact]
        public void ElementEventIndexesItsElementsAndDeletesStaleDocumentsOfTheirContainer()
        {
            Assert.Equal(HttpStatusCode.Accepted, _host.Linked.StatusCode);
            // The stale document sits in the valve manual's container, which the event names.
            var stale = IndexStaleDocument(ValveManual);

            // elementUpdated names the valve manual by id, type and facet.
            var response = _host.Post("elementUpdated", new
            {
                storage = new { id = IndexerHost.Tenant },
                elements = new[] { new { id = ValveManual, type = "Manual", facetName = "documents" } },
            });

            // No wait follows, so the test relies on the element being indexed and the stale
            // document deleted before the response.
            Assert.Equal(HttpStatusCode.Accepted, response.StatusCode);
            var documents = Documents(IndexerHost.Tenant).Where(x => Field(x, "_raw.containerId") == ValveManual.ToString()).Select(x => x.Id).ToList();
            Assert.DoesNotContain(stale, documents);
            // Two documents remain in the valve manual's container once the stale one is gone.
            Assert.Equal(2, documents.Count);
        }

        [Fact]
        public void LinkedIsAcknowledged()
        {
            Assert.Equal(HttpStatusCode.Accepted, _host.Post("systemLinked", new { storage = new { id = IndexerHost.Tenant } }).StatusCode);
        }

        private static int RunConsole(params string[] args)
        {
            // Takes the test's output folder relative to the test project, e.g. bin/Debug plus the
            // framework folder, and applies it to the console project, so the console built with
            // the same configuration runs.
            var output = Path.GetRelativePath(Path.Combine(StandIns.Root, "tests", "Evvitor.Service.Tests"), AppContext.BaseDirectory);
            var folder = Path.Combine(StandIns.Root, "src", "Evvitor.Service.Evrolix.Console", output);
            // Output is redirected and read asynchronously before waiting, so a full pipe cannot
            // stall the process; the text also serves as the assertion message.
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(folder, "Evvitor.Service.Evrolix.Console.dll"));
            args.ToList().ForEach(start.ArgumentList.Add);
            using var process = Process.Start(start);
            var log = process.StandardOutput.ReadToEndAsync();
            // Gives the console up to two minutes to exit.
            Assert.True(process.WaitForExit(120_000), log.Result);
            return process.ExitCode;
        }

        [Fact]
        public void ConsoleFullFetchCrawlsTheStoredTenant()
        {
            Assert.Equal(HttpStatusCode.Accepted, _host.Linked.StatusCode);
            var stale = IndexStaleDocument(Guid.NewGuid());

            // fullfetch with -t crawls the named tenant; both forms here are expected to exit with
            // code 1.
            Assert.Equal(1, RunConsole("fullfetch", "-t", IndexerHost.Tenant.ToString()));

            var documents = Documents(IndexerHost.Tenant);
            Assert.DoesNotContain(documents, x => x.Id == stale);
            // The stale document is gone and the six backed ones remain.
            Assert.Equal(6, documents.Count);
            // Without -t the console also exits with code 1.
            Assert.Equal(1, RunConsole("fullfetch"));
        }
    }
}
