/*
 * Exercises the Evrolix search proxy through a test host. Link, update and unlink events write or
 * remove per-tenant settings in the config store, other events are only acknowledged, and POST
 * /search returns one hit per content id with an HTML snippet. xUnit creates a new instance for
 * every test, so each test gets its own server, tenant and external system id and starts with no
 * stored settings. Search data is indexed straight into the Evrolix server under the test's
 * tenant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Evvitor.Service.Core.ConfigStore.SqlServer;
using Evvitor.Service.EvrolixApi;
using Evvitor.Service.SearchProxy.Evrolix;
using Xunit;

namespace Evvitor.Service.Tests
{
    [Collection("stand-ins")]
    public sealed class SearchProxyTests : IDisposable
    {
        /// <summary>
        /// Settings are stored under the tenant GUID, this prefix and the setting name, as Stored
        /// builds them.
        /// </summary>
        private const string Prefix = ".9741E0CF4CD6480F9D3B2D72D95F5FB2_";

        private readonly TestServer _server = StandIns.Host<Startup>("Evvitor.Service.SearchProxy.Evrolix");
        private readonly HttpClient _client;
        private readonly SqlServerConfigStore _store;
        private readonly Guid _tenant = Guid.NewGuid();
        private readonly string _externalSystemId = Guid.NewGuid().ToString();

        public SearchProxyTests()
        {
            _client = _server.CreateClient();
            var settings = StandIns.Settings("Evvitor.Service.SearchProxy.Evrolix");
            _store = new SqlServerConfigStore(settings.GetValue<string>("ConfigStoreConnection"), settings.GetValue<string>("ConfigStoreTableName"));
        }

        public void Dispose() => _server.Dispose();

        private HttpResponseMessage Post(string eventType, object data) => _client.PostAsync("/", Events.Event(eventType, data)).Result;

        /// <summary>
        /// The defaults give a valid link; tests pass a null URL or an empty filter list to make it
        /// fail, and filterTypes travels as a JSON array inside a string.
        /// </summary>
        private HttpResponseMessage Link(string url = StandIns.EvrolixUrl, string filterTypes = "[\"name\"]") =>
            Post("systemLinked", new
            {
                storage = new { id = _tenant },
                externalSystem = new
                {
                    attributes = Events.Attributes(("id", _externalSystemId), ("customEvrolixUrl", url), ("customEvrolixLicensekey", "licence-of-the-tenant"), ("customSearchFilterAttributeType", filterTypes)),
                },
            });

        private string Stored(string name) => _store.GetAsync(_tenant + Prefix + name).Result;

        [Fact]
        public void RootAndStatusAnswer()
        {
            Assert.StartsWith("SearchProxy for Evrolix ", _client.GetStringAsync("/").Result);
            Assert.Equal("All OK", _client.GetStringAsync("/search").Result);
        }

        [Fact]
        public void LinkedStoresUrlLicenceAndFilterTypesAndFailsWithoutUrlOrFilterTypes()
        {
            // A missing URL and an empty filter list are each refused with 500 and store nothing.
            Assert.Equal(HttpStatusCode.InternalServerError, Link(url: null).StatusCode);
            Assert.Equal(HttpStatusCode.InternalServerError, Link(filterTypes: "[]").StatusCode);
            Assert.Null(Stored("EVROLIX_URL"));

            Assert.Equal(HttpStatusCode.Accepted, Link().StatusCode);
            Assert.Equal(StandIns.EvrolixUrl, Stored("EVROLIX_URL"));
            Assert.Equal("licence-of-the-tenant", Stored("EVROLIX_LICENSEKEY"));
            Assert.Equal("[\"name\"]", Stored("SEARCH_FILTER_ATTRIBUTE_TYPES"));
            // The external system id is stored too, which is how updates find the tenant.
            Assert.Equal(_externalSystemId, Stored("ID"));
        }

        [Fact]
        public void UpdatedReplacesTheSettingsOfTheTenantFoundByTheExternalSystemId()
        {
            Link();
            object Updated(string id) => new { attributes = Events.Attributes(("id", id), ("customEvrolixUrl", "http://127.0.0.1:5399/"), ("customSearchFilterAttributeType", "[\"name\",\"description\"]")) };

            // An unknown external system id still gets 202, but the body reports the error and the
            // stored URL stays.
            var unknown = Post("systemUpdated", Updated("unknown-external-system"));
            Assert.Equal(HttpStatusCode.Accepted, unknown.StatusCode);
            Assert.Contains("Error updating config store", unknown.Content.ReadAsStringAsync().Result);
            Assert.Equal(StandIns.EvrolixUrl, Stored("EVROLIX_URL"));

            Assert.Equal(HttpStatusCode.Accepted, Post("systemUpdated", Updated(_externalSystemId)).StatusCode);
            Assert.Equal("http://127.0.0.1:5399/", Stored("EVROLIX_URL"));
            Assert.Equal("[\"name\",\"description\"]", Stored("SEARCH_FILTER_ATTRIBUTE_TYPES"));
            // The update carried no licence key, so the stored one becomes an empty string:
            // settings are replaced, not merged.
            Assert.Equal(string.Empty, Stored("EVROLIX_LICENSEKEY"));
        }

        [Fact]
        public void UnlinkedRemovesTheSettings()
        {
            Link();
            var unlinked = new { storage = new { id = _tenant } };

            Assert.Equal(HttpStatusCode.Accepted, Post("systemUnlinked", unlinked).StatusCode);
            Assert.Null(Stored("EVROLIX_URL"));
            // Unlinking again, with nothing stored, answers 500.
            Assert.Equal(HttpStatusCode.InternalServerError, Post("systemUnlinked", unlinked).StatusCode);
        }

        [Fact]
        public void TokenCreatedAndElementEventsAreAcknowledged()
        {
            // The tenant was never linked here, yet both events get 202.
            Assert.Equal(HttpStatusCode.Accepted, Post("systemTokenCreated", new { storage = new { id = _tenant } }).StatusCode);
            Assert.Equal(HttpStatusCode.Accepted, Post("elementChanged", new { storage = new { id = _tenant } }).StatusCode);
        }

        /// <summary>
        /// Builds a document whose version and container ids are both versionId; each field gets a
        /// single value.
        /// </summary>
        private MappedEvrolixDocument Document(Guid versionId, int lcid, params (string Name, string Value)[] fields)
        {
            var document = new MappedEvrolixDocument(_tenant, Guid.NewGuid(), versionId, versionId, lcid);
            foreach (var field in fields)
            {
                document.Fields[field.Name] = new List<string> { field.Value };
            }
            return document;
        }

        /// <summary>
        /// Returns the parsed hit list on 200 and null on any other status.
        /// </summary>
        private List<JObject> Search(string tenantKey, string searchTerm)
        {
            // Searches in culture 1033 with scope viewer.
            var body = new StringContent(JsonConvert.SerializeObject(new { tenantKey, searchTerm, lcid = 1033, scope = "viewer" }), Encoding.UTF8, "application/json");
            var response = _client.PostAsync("/search", body).Result;
            return response.StatusCode == HttpStatusCode.OK ? JArray.Parse(response.Content.ReadAsStringAsync().Result).Cast<JObject>().ToList() : null;
        }

        [Fact]
        public void SearchAnswersSnippetsGroupedByContentIdBestScoreFirst()
        {
            Link();
            var manual = Guid.NewGuid();
            var station = Guid.NewGuid();
            // Manual: an element document with a view URL, a linked file whose body matches, and a
            // linked file without URL whose body does not. Station: a javascript: URL and the term
            // three more times in its body. The last document is in culture 1031.
            var documents = new[]
            {
                Document(manual, 1033, ("_str.url", "http://127.0.0.1:5310/view/manual"), ("_str.evvitor.name", "Pump manual"), ("_str.body", "Pump manual")),
                Document(manual, 1033, ("_str.url", "http://127.0.0.1:5310/view/manual"), ("_str.evvitor.name", "Pump manual"), ("_raw.originLink", "http://127.0.0.1:5310/files/pump-manual.txt"), ("_str.body", "Inspect the pump impeller.")),
                Document(manual, 1033, ("_str.evvitor.name", "Pump manual"), ("_raw.originLink", "http://127.0.0.1:5310/files/plain-link.bin"), ("_str.body", "no match here")),
                Document(station, 1033, ("_str.url", "javascript:alert(1)"), ("_str.evvitor.name", "Pump station"), ("_str.body", "Pump station pump pump")),
                Document(Guid.NewGuid(), 1031, ("_str.url", "http://127.0.0.1:5310/view/de"), ("_str.evvitor.name", "Pumpe pump"), ("_str.body", "pump")),
            };
            EvrolixApiService.GetEvroLixIndexerApi(StandIns.EvrolixUrl, "licence-of-the-tenant", null).IndexDocumentAsync(new EvrolixApi.Body.Documents(documents).ToString()).Wait();

            var results = Search(_tenant.ToString(), "pump");

            // Hits are grouped into one result per content id and the culture-1031 document is
            // absent, leaving the station first with the higher score.
            Assert.Equal(new[] { station.ToString(), manual.ToString() }, results.Select(x => (string)x["mainKey"]));
            Assert.True((float)results[0]["hitScore"] > (float)results[1]["hitScore"]);
            var stationSnippet = (string)results[0]["associationSnippet"];
            // The javascript: URL is rendered as #, and the matched word keeps its case inside
            // strong.
            Assert.Contains("<span>Element:</span> <a target=\"_blank\" href=\"#\" ><strong>Pump</strong> station</a>", stationSnippet);
            var manualSnippet = (string)results[1]["associationSnippet"];
            Assert.Contains("<span>Element:</span> <a target=\"_blank\" href=\"http://127.0.0.1:5310/view/manual\" ><strong>Pump</strong> manual</a>", manualSnippet);
            // The matching linked file appears under Linked document with its own link, followed
            // by a body excerpt with the term marked.
            Assert.Contains("<span>Linked document:</span> <a target=\"_blank\" href=\"http://127.0.0.1:5310/files/pump-manual.txt\" >", manualSnippet);
            Assert.Contains("...Inspect the <strong>pump</strong> impeller....<br/>", manualSnippet);
            // The linked file whose body lacks the term is left out of the snippet.
            Assert.DoesNotContain("plain-link.bin", manualSnippet);

            // An unknown tenant gets a non-200 answer.
            Assert.Null(Search(Guid.NewGuid().ToString(), "pump"));
        }
    }
}
