/*
 * Registers CrawlersService as a dependency-injection singleton for chosen settings and crawler
 * types. The instance is built on first resolve from the container's configuration, config store
 * and certificate provider.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Evvitor.Service.Core.ConfigStore;
using Evvitor.Service.Evrolix.EvvitorConnection;
using Evvitor.Service.EvrolixApi.Services;

namespace Evvitor.Service.Evrolix.Crawler
{
    public static class CrawlersServiceExtensions
    {
        public static IServiceCollection AddCrawlersServiceSingleton<TCustomSettings, TCrawler>(this IServiceCollection services,
            Func<EvvitorConnectionState, IClientCertificateProvider, TCrawler> crawlerFactoryFunc = null)
            where TCustomSettings : CustomSettingsBase, new()
            where TCrawler : CrawlerBase
        {
            if (services == null)
                throw new ArgumentNullException(nameof(services), "The specified service collection cannot be null");
            // IConfigStore must already be registered when this method is called; a later
            // registration is not enough and this throws.
            if (services.All(x => x.ServiceType != typeof(IConfigStore)))
                throw new InvalidOperationException("IConfigStore must be injected first in services-collection");

            // GetService returns null for unregistered services, and those nulls are passed on as
            // they are. A null crawlerFactoryFunc makes Factory use its reflection default. The
            // TCrawler-typed function is accepted as a CrawlerBase function because Func is
            // covariant in its result.
            services.AddSingleton(x => CrawlersService.Factory<TCustomSettings, TCrawler>(
                x.GetService<IConfiguration>(),
                x.GetService<IConfigStore>(),
                x.GetService<IClientCertificateProvider>(),
                crawlerFactoryFunc));
            return services;
        }
    }
}
