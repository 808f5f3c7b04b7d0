/*
 * Loads one client certificate at construction, choosing the source from the options' Kind: base64
 * data, a file path, or an Azure Key Vault certificate URI held in Data. The result is cached and
 * returned by GetClientCertificate. An unknown kind or missing options leave it null, and a load
 * failure also leaves it null after logging.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Azure.Identity;
using Azure.Security.KeyVault.Certificates;
using Microsoft.Extensions.Options;
using Serilog;

namespace Evvitor.Service.EvrolixApi.Services
{
    public class ConfigurableClientCertificateProvider : IClientCertificateProvider
    {
        private readonly X509Certificate2 _clientCertificate;

        public ConfigurableClientCertificateProvider(IOptions<ClientCertificateProviderOptions> options)
        {
            try
            {
                // Null options or a null Value make Kind null, which falls to the discard arm, as
                // Invalid does.
                _clientCertificate = options?.Value?.Kind switch
                {
                    ClientCertificateProviderKind.Base64 =>
                        ParseBase64ClientCertificate(options?.Value?.Data),
                    ClientCertificateProviderKind.LocalPath =>
                        ReadLocalPathClientCertificate(options?.Value?.Data),
                    ClientCertificateProviderKind.KeyVault =>
                        RetrieveKeyVaultClientCertificate(options?.Value?.Data),
                    _ => null
                };
            }
            catch (Exception e)
            {
                _clientCertificate = null;
                // Only the message is logged; the exception type and stack trace are dropped.
                Log.Error("Error loading client certificate: {message}", e.Message);
            }
        }

        private static X509Certificate2 ParseBase64ClientCertificate(string data)
        {
            return new X509Certificate2(Convert.FromBase64String(data));
        }

        private static X509Certificate2 ReadLocalPathClientCertificate(string data)
        {
            return new X509Certificate2(data);
        }

        private static X509Certificate2 RetrieveKeyVaultClientCertificate(string data)
        {
            // Data must be a full certificate identifier URI, which the parser splits into the
            // vault URI and the certificate name; the download then runs synchronously inside the
            // constructor.
            var kvIdentifierParser = new KeyVaultCertificateIdentifier(new Uri(data));
            var client = new CertificateClient(kvIdentifierParser.VaultUri, new DefaultAzureCredential());
            var cert = client.DownloadCertificate(kvIdentifierParser.Name);
            return cert.Value;
        }

        public X509Certificate GetClientCertificate()
        {
            return _clientCertificate;
        }
    }
}
