/*
 * Exercises an in-memory host of the unique ID service over HTTP. The admin endpoint adds, updates
 * and removes subscribers, each keyed by a GUID and holding one token, and the id endpoint hands
 * out numbered IDs for a token and a format. Each test instance starts its own TestServer and
 * client, and Dispose shuts the server down after every test.
 */
using System;
using System.Net;
using System.Net.Http;
using Microsoft.AspNetCore.TestHost;
using Newtonsoft.Json.Linq;
using Evvitor.Service.UniqueIdService;
using Xunit;

namespace Evvitor.Service.Tests
{
    [Collection("stand-ins")]
    public sealed class UniqueIdServiceTests : IDisposable
    {
        private const string AdminUser = "symbioid-admin";
        private const string AdminPassword = "Admin-StandIn-1";

        private readonly TestServer _server = StandIns.Host<Startup>("Evvitor.Service.UniqueIdService");
        private readonly HttpClient _client;

        public UniqueIdServiceTests()
        {
            _client = _server.CreateClient();
        }

        public void Dispose() => _server.Dispose();

        /// <summary>
        /// Sends a POST carrying the credential headers and returns only the status code, blocking
        /// on Result. Setting withUser to false leaves out the username header, and a null token
        /// leaves out the token header.
        /// </summary>
        private HttpStatusCode Admin(string action, object subscriber, string token, string password = AdminPassword, bool withUser = true)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, $"/admin/subscribers/{action}");
            if (withUser) request.Headers.Add("symbioid-username", AdminUser);
            request.Headers.Add("symbioid-password", password);
            request.Headers.Add("symbioid-subscriber", subscriber.ToString());
            if (token != null) request.Headers.Add("symbioid-token", token);
            return _client.SendAsync(request).Result.StatusCode;
        }

        /// <summary>
        /// The format is escaped because it can contain braces. GetStringAsync throws on a
        /// non-success status, so the Forbidden checks call GetAsync directly.
        /// </summary>
        private JObject GetId(string token, string prefix, Guid requestId) =>
            JObject.Parse(_client.GetStringAsync($"/id/{token}/{Uri.EscapeDataString(prefix)}/{requestId}").Result);

        [Fact]
        public void IdsCountPerSubscriberAndPrefixAndRepeatForTheSameRequest()
        {
            var token = Guid.NewGuid().ToString("N");
            Assert.Equal(HttpStatusCode.OK, Admin("add", Guid.NewGuid(), token));
            var first = Guid.NewGuid();

            // Numbering is traced per format: a new request ID moves INV-1 to INV-2, and repeating
            // the first request ID returns INV-1 again. A different format starts again at 1 even
            // with the same request ID.
            var id = GetId(token, "INV-{0}", first);
            Assert.Equal("INV-{0}", (string)id["format"]);
            Assert.Equal(first, (Guid)id["requestId"]);
            Assert.Equal("INV-1", (string)id["uniqueId"]);
            Assert.Equal("INV-1", (string)GetId(token, "INV-{0}", first)["uniqueId"]);
            Assert.Equal("INV-2", (string)GetId(token, "INV-{0}", Guid.NewGuid())["uniqueId"]);
            Assert.Equal("Q1", (string)GetId(token, "Q{0}", first)["uniqueId"]);
            // A format with no placeholder still gets the number appended, giving N1 and then N2.
            // The unbalanced "B{" is accepted and gives B{1.
            Assert.Equal("N1", (string)GetId(token, "N", first)["uniqueId"]);
            Assert.Equal("N2", (string)GetId(token, "N", Guid.NewGuid())["uniqueId"]);
            Assert.Equal("B{1", (string)GetId(token, "B{", first)["uniqueId"]);
            // The doubled braces in the interpolated string send the literal {0}.
            Assert.Equal(HttpStatusCode.Forbidden, _client.GetAsync($"/id/unknown-token/INV-{{0}}/{first}").Result.StatusCode);
        }

        [Fact]
        public void AdminChangesNeedTheDatabaseLoginAndKnownOrNewSubscribers()
        {
            var subscriber = Guid.NewGuid();
            var token = Guid.NewGuid().ToString("N");
            // A wrong password and a missing username are both answered with BadRequest, not an
            // authorization status.
            Assert.Equal(HttpStatusCode.BadRequest, Admin("add", subscriber, token, password: "wrong"));
            Assert.Equal(HttpStatusCode.BadRequest, Admin("add", subscriber, token, withUser: false));
            Assert.Equal(HttpStatusCode.BadRequest, Admin("add", "not-a-guid", token));
            Assert.Equal(HttpStatusCode.OK, Admin("add", subscriber, token));
            // A second add is rejected when it repeats the subscriber or repeats the token.
            Assert.Equal(HttpStatusCode.BadRequest, Admin("add", subscriber, Guid.NewGuid().ToString("N")));
            Assert.Equal(HttpStatusCode.BadRequest, Admin("add", Guid.NewGuid(), token));

            var newToken = Guid.NewGuid().ToString("N");
            // After the update, only the new token is accepted by the id endpoint.
            Assert.Equal(HttpStatusCode.OK, Admin("update", subscriber, newToken));
            Assert.Equal(HttpStatusCode.BadRequest, Admin("update", Guid.NewGuid(), Guid.NewGuid().ToString("N")));
            Assert.Equal(HttpStatusCode.OK, _client.GetAsync($"/id/{newToken}/A{{0}}/{Guid.NewGuid()}").Result.StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, _client.GetAsync($"/id/{token}/A{{0}}/{Guid.NewGuid()}").Result.StatusCode);

            // Remove needs no token header, and a second remove of the same subscriber fails.
            Assert.Equal(HttpStatusCode.OK, Admin("remove", subscriber, null));
            Assert.Equal(HttpStatusCode.BadRequest, Admin("remove", subscriber, null));
            Assert.Equal(HttpStatusCode.Forbidden, _client.GetAsync($"/id/{newToken}/A{{0}}/{Guid.NewGuid()}").Result.StatusCode);
        }

        [Theory]
        [InlineData("/", "Unique ID service")]
        [InlineData("/Privacy", "Privacy")]
        [InlineData("/Error", "Error.")]
        public void PagesRender(string path, string heading)
        {
            var response = _client.GetAsync(path).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains($"<h1>{heading}</h1>", response.Content.ReadAsStringAsync().Result);
        }
    }
}
