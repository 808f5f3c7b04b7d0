using System;
using Microsoft.Extensions.DependencyInjection;

namespace Evvitor.Service.Core.ConfigStore
{
    public static class ConfigStoreServiceCollectionExtensions
    {
        /// <summary>
        /// Builds the store at once, so a store that cannot be reached fails here, and registers it
        /// as the IConfigStore singleton.
        /// </summary>
        public static IServiceCollection AddConfigStore(this IServiceCollection services, Func<IGlobalConfiguration, IGlobalConfiguration<IConfigStore>> configure)
        {
            return services.AddSingleton(configure(new GlobalConfiguration()).ConfigStore);
        }

        private class GlobalConfiguration : IGlobalConfiguration
        {
        }
    }
}
