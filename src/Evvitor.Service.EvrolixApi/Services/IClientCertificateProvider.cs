/*
 * Single accessor for the client certificate, hiding how it was loaded.
 */
using System.Security.Cryptography.X509Certificates;

namespace Evvitor.Service.EvrolixApi.Services
{
    public interface IClientCertificateProvider
    {
        X509Certificate GetClientCertificate();
    }
}
