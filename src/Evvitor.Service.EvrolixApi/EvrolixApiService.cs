/*
 * Builds Refit clients for the Evrolix converter, indexer and search APIs. Each factory rejects a
 * blank API URL. It then gives Refit a Json.NET content serializer and a handler factory that
 * creates an EvrolixAwareHttpClientHandler. As a result, requests from the returned client have
 * their URL rewritten around the license-key marker and pass through the optional dump action
 * before being sent. The three methods differ only in the interface type passed to Refit.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

using Azure.Identity;
using Azure.Security.KeyVault.Certificates;

using Refit;

namespace Evvitor.Service.EvrolixApi
{
    public static class EvrolixApiService
    {
        [SuppressMessage("Design", "MA0051:Method is too long")]
        public static IEvrolixConverterApi GetEvroLixConverterApi(string apiUrl, string evrolixLicenseKey, X509Certificate clientCertificate, Action<HttpRequestMessage> dumpRequestDataAction = null)
        {
            // Null, empty and whitespace-only URLs fail here. The license key, certificate and
            // dump action are not checked: the handler treats a null key as empty and skips a null
            // certificate.
            if (string.IsNullOrWhiteSpace(apiUrl))
            {
                throw new InvalidOperationException("The api URL was missing.");
            }

            return RestService.For<IEvrolixConverterApi>(
                apiUrl,
                new RefitSettings
                {
                    // The Evrolix types carry Json.NET attributes and constructors.
                    ContentSerializer = new NewtonsoftJsonContentSerializer(),
                    HttpMessageHandlerFactory = () =>
                    {
                        // Each call of this factory builds a new handler around the key,
                        // certificate and dump action captured from the method arguments.
                        return new EvrolixAwareHttpClientHandler(evrolixLicenseKey, clientCertificate, dumpRequestDataAction);
                    },
                });
        }

        [SuppressMessage("Design", "MA0051:Method is too long")]
        public static IEvrolixIndexerApi GetEvroLixIndexerApi(string apiUrl, string evrolixLicenseKey, X509Certificate clientCertificate, Action<HttpRequestMessage> dumpRequestDataAction = null)
        {
            if (string.IsNullOrWhiteSpace(apiUrl))
            {
                throw new InvalidOperationException("The api URL was missing.");
            }

            // Same setup as the converter client, typed to the indexer interface.
            return RestService.For<IEvrolixIndexerApi>(
                apiUrl,
                new RefitSettings
                {
                    ContentSerializer = new NewtonsoftJsonContentSerializer(),
                    HttpMessageHandlerFactory = () =>
                    {
                        return new EvrolixAwareHttpClientHandler(evrolixLicenseKey, clientCertificate, dumpRequestDataAction);
                    },
                });
        }

        [SuppressMessage("Design", "MA0051:Method is too long")]
        public static IEvrolixSearchApi GetEvroLixSearchApi(string apiUrl, string evrolixLicenseKey, X509Certificate clientCertificate, Action<HttpRequestMessage> dumpRequestDataAction = null)
        {
            if (string.IsNullOrWhiteSpace(apiUrl))
            {
                throw new InvalidOperationException("The api URL was missing.");
            }

            // Same setup again, typed to the search interface.
            return RestService.For<IEvrolixSearchApi>(
                apiUrl,
                new RefitSettings
                {
                    ContentSerializer = new NewtonsoftJsonContentSerializer(),
                    HttpMessageHandlerFactory = () =>
                    {
                        return new EvrolixAwareHttpClientHandler(evrolixLicenseKey, clientCertificate, dumpRequestDataAction);
                    },
                });
        }
    }
}
