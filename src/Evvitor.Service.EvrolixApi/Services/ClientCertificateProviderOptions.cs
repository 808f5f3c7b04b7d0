/*
 * Options naming the certificate source (Kind) and its base64 text, path or Key Vault URI (Data).
 */
namespace Evvitor.Service.EvrolixApi.Services
{
    public enum ClientCertificateProviderKind
    {
        /// <summary>
        /// The zero default, which yields no certificate.
        /// </summary>
        Invalid = 0,
        Base64 = 1,
        LocalPath = 2,
        KeyVault = 3
    }
}

namespace Evvitor.Service.EvrolixApi.Services
{
    public class ClientCertificateProviderOptions
    {
        public string Data { get; set; }
        public ClientCertificateProviderKind Kind { get; set; }
    }
}
