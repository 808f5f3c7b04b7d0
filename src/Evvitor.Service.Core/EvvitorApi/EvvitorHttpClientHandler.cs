/*
 * Adds the token header to each request and redirects /expand requests to the relative URI in
 * their path query value, resolved against the API URL.
 */
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Evvitor.Service.Core.EvvitorApi
{
    public class EvvitorHttpClientHandler : HttpClientHandler
    {
        private readonly Uri _apiUrl;
        private readonly string _token;

        public EvvitorHttpClientHandler(string token, string apiUrl)
        {
            _token = token;
            // The slash keeps the last segment: base /api resolves items to /items, while base
            // /api/ resolves it to /api/items.
            if (!apiUrl.EndsWith("/")) apiUrl += "/";
            _apiUrl = new Uri(apiUrl);
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.RequestUri.AbsolutePath.EndsWith("/expand"))
            {
                var q = QueryHelpers.ParseQuery(request.RequestUri.Query);
                string relativeExpandUri = q["path"].ToString();
                // A root-relative path would drop the base path, and an empty path value throws an
                // index error here.
                if (relativeExpandUri[0] == '/') throw new InvalidOperationException("relativeExpandUri must never start with a slash");
                request.RequestUri = new Uri(_apiUrl, relativeExpandUri);
            }
            request.Headers.Add("evvitor-auth-token", _token);
            return base.SendAsync(request, cancellationToken);
        }
    }
}
