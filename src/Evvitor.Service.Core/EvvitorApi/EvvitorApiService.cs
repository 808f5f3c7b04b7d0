/*
 * Validates an API URL, token and optional timeout, then builds a Refit client for the Evvitor
 * interface, either registered as a singleton in dependency injection or returned directly. Each
 * client wraps an HttpClient whose handler is an EvvitorHttpClientHandler holding the token and
 * URL, and uses Newtonsoft JSON with EvvitorSerializerSettings.Default. The client keeps
 * HttpClient's default 100-second timeout unless a positive number of seconds is given.
 * CreateEvvitorApi does no checks of its own, so its callers validate first.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Refit;
using Evvitor.Service.Core.Serialization;
using System;
using System.Net.Http;

namespace Evvitor.Service.Core.EvvitorApi
{
    public static class EvvitorApiService
    {
        public static IServiceCollection AddEvvitorApi(this IServiceCollection services, string apiUrl, string apiToken, int? timeoutInSeconds = null)
        {
            // Only a null services argument raises ArgumentNullException. An empty or whitespace
            // URL or token raises InvalidOperationException, and a timeout of 0 or -5 raises
            // ArgumentOutOfRangeException, while null is allowed.
            if (services == null) throw new ArgumentNullException(nameof(services));

            if (string.IsNullOrWhiteSpace(apiUrl)) throw new InvalidOperationException("The api URL was missing.");
            if (string.IsNullOrWhiteSpace(apiToken)) throw new InvalidOperationException("The api token was missing.");
            if (timeoutInSeconds != null && timeoutInSeconds <= 0) throw new ArgumentOutOfRangeException(nameof(timeoutInSeconds), "The timeout value must be greater than zero.");

            // Singleton: one HttpClient and handler serve every resolution. Arguments are
            // checked once at registration, not per resolution.
            return services.AddSingleton(_ => CreateEvvitorApi(apiUrl, apiToken, timeoutInSeconds));
        }

        public static T GetEvvitorApi<T>(string apiUrl, string apiToken, int? timeoutInSeconds = null) where T : IEvvitorApiBase
        {
            if (string.IsNullOrWhiteSpace(apiUrl)) throw new InvalidOperationException("The api URL was missing.");
            if (string.IsNullOrWhiteSpace(apiToken)) throw new InvalidOperationException("The api token was missing.");
            if (timeoutInSeconds != null && timeoutInSeconds <= 0) throw new ArgumentOutOfRangeException(nameof(timeoutInSeconds), "The timeout value must be greater than zero.");

            // Local factory that builds a new handler on each call; the HttpClient receives one
            // immediately.
            HttpMessageHandler httpMessageHandler() => new EvvitorHttpClientHandler(apiToken, apiUrl);
            var client = new HttpClient(httpMessageHandler())
            {
                BaseAddress = new Uri(apiUrl),
            };

            // Example: 30 becomes a 30-second Timeout, and null leaves the HttpClient default in
            // place.
            if (timeoutInSeconds != null) client.Timeout = TimeSpan.FromSeconds(timeoutInSeconds.Value);

            var refitSettings = new RefitSettings
            {
                ContentSerializer = new NewtonsoftJsonContentSerializer(EvvitorSerializerSettings.Default),
                HttpMessageHandlerFactory = httpMessageHandler,
            };
            // T is limited to IEvvitorApiBase, but any interface Refit can build is accepted at
            // compile time.
            return RestService.For<T>(client, refitSettings);
        }

        /// <summary>
        /// Runs the same checks as the registration path, but builds a fresh client and handler on
        /// every call instead of sharing one.
        /// </summary>
        public static IEvvitorApi GetEvvitorApi(string apiUrl, string apiToken, int? timeoutInSeconds = null)
        {
            if (string.IsNullOrWhiteSpace(apiUrl)) throw new InvalidOperationException("The api URL was missing.");
            if (string.IsNullOrWhiteSpace(apiToken)) throw new InvalidOperationException("The api token was missing.");
            if (timeoutInSeconds != null && timeoutInSeconds <= 0) throw new ArgumentOutOfRangeException(nameof(timeoutInSeconds), "The timeout value must be greater than zero.");
            return CreateEvvitorApi(apiUrl, apiToken, timeoutInSeconds);
        }

        /// <summary>
        /// The URL must parse as an absolute Uri for BaseAddress; otherwise the Uri constructor
        /// throws here.
        /// </summary>
        private static IEvvitorApi CreateEvvitorApi(string apiUrl, string apiToken, int? timeoutInSeconds = null)
        {
            HttpMessageHandler httpMessageHandler() => new EvvitorHttpClientHandler(apiToken, apiUrl);
            var client = new HttpClient(httpMessageHandler())
            {
                BaseAddress = new Uri(apiUrl),
            };

            if (timeoutInSeconds != null) client.Timeout = TimeSpan.FromSeconds(timeoutInSeconds.Value);

            var refitSettings = new RefitSettings
            {
                ContentSerializer = new NewtonsoftJsonContentSerializer(EvvitorSerializerSettings.Default),
                HttpMessageHandlerFactory = httpMessageHandler,
            };
            return RestService.For<IEvvitorApi>(client, refitSettings);
        }
    }
}
