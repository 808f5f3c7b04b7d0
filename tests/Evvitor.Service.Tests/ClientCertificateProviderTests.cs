/*
 * Checks that the configurable client certificate provider loads the same certificate from base64
 * PFX data and from a file path, and gives null for undecodable data or the Invalid kind.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Options;
using Evvitor.Service.EvrolixApi.Services;
using Xunit;

namespace Evvitor.Service.Tests
{
    public class ClientCertificateProviderTests
    {
        /// <summary>
        /// A new provider is built from the options on each call, so every assertion sees only the
        /// kind and data it passes.
        /// </summary>
        private static X509Certificate Load(ClientCertificateProviderKind kind, string data) =>
            new ConfigurableClientCertificateProvider(Options.Create(new ClientCertificateProviderOptions { Kind = kind, Data = data })).GetClientCertificate();

        [Fact]
        public void LoadsBase64AndLocalPathCertificatesAndNoneOnBadData()
        {
            using var key = RSA.Create(2048);
            // The certificate is valid from a day before to a day after now, so it is current
            // whenever the test runs.
            using var certificate = new CertificateRequest("CN=evrolix-client", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            var pfx = certificate.Export(X509ContentType.Pfx);
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, pfx);

            // Thumbprints are compared because each load returns a separate certificate instance.
            Assert.Equal(certificate.GetCertHashString(), Load(ClientCertificateProviderKind.Base64, Convert.ToBase64String(pfx)).GetCertHashString());
            Assert.Equal(certificate.GetCertHashString(), Load(ClientCertificateProviderKind.LocalPath, path).GetCertHashString());
            Assert.Null(Load(ClientCertificateProviderKind.Base64, "not base64"));
            // A readable path still gives null here, so the kind, not the data, decides that
            // nothing loads.
            Assert.Null(Load(ClientCertificateProviderKind.Invalid, path));
            File.Delete(path);
        }
    }
}
