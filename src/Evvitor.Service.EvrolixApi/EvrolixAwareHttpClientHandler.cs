using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Evvitor.Service.EvrolixApi
{
    /// <summary>
    /// A class extending the default handling of a <c>HttpClientHandler</c> by adding Evrolix authority management as well as client certificate handling.
    /// Initialized by the main service.
    /// </summary>
    public class EvrolixAwareHttpClientHandler : HttpClientHandler
    {
        /// <summary>
        /// Only URLs that start with this authority keep their path segments and get the real key.
        /// </summary>
        public const string DEVELOPERPORTAL_AUTHORITY = "http://evrolix.org/";

        public const string LICENSEKEY_MARKER = "EVROLIXLICENSEKEY";

        private readonly Action<HttpRequestMessage> _dumpRequestDataAction;

        private readonly string _licenseKeyPattern;

        private readonly string _licenseKeyValue;

        public EvrolixAwareHttpClientHandler(string evrolixLicenseKey, X509Certificate clientCertificate, Action<HttpRequestMessage> dumpRequestDataAction)
            : base()
        {
            // A null or blank key becomes empty, and the pattern then also takes the preceding
            // dot, so ".EVROLIXLICENSEKEY" is removed whole.
            _licenseKeyValue = evrolixLicenseKey?.Trim() ?? string.Empty;
            _dumpRequestDataAction = dumpRequestDataAction;
            _licenseKeyPattern = (_licenseKeyValue == string.Empty)
                ? $".{LICENSEKEY_MARKER}"
                : LICENSEKEY_MARKER;

            if (clientCertificate != null)
            {
                _ = ClientCertificates.Add(clientCertificate);
            }
        }

        [SuppressMessage("Design", "MA0051:Method is too long")]
        protected Uri FixRequestUrl(Uri requestUri)
        {
            var builder = new UriBuilder(requestUri);

            var pathLicenseKeyValue = _licenseKeyValue;
            var pathLicenseKeyPattern = _licenseKeyPattern;

            // Other hosts lose their second path segment and the key marker, so the key is never
            // sent there.
            if (!builder.Uri.AbsoluteUri.StartsWith(DEVELOPERPORTAL_AUTHORITY))
            {
                // Build path without the Evrolix license segment.
                builder.Path = builder.Path.Replace(@"//", @"/");
                // Segments are taken from the path with the double slashes already collapsed; for
                // "/a/b/c" segment 1 is "a/" and the path becomes "/b/c".
                builder.Path = string.Concat(builder.Uri.Segments.Where((x, i) => i != 1));

                // Evrolix indexer API
                pathLicenseKeyValue = string.Empty;
                // The dot is removed with the marker so no trailing dot is left behind.
                pathLicenseKeyPattern = $".{LICENSEKEY_MARKER}";
            }

            builder.Path = builder.Path.Replace(pathLicenseKeyPattern, pathLicenseKeyValue);

            return builder.Uri;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Rewritten before the dump action so logged requests match what is sent.
            request.RequestUri = FixRequestUrl(request.RequestUri);
            _dumpRequestDataAction?.Invoke(request);

            return base.SendAsync(request, cancellationToken);
        }
    }
}
