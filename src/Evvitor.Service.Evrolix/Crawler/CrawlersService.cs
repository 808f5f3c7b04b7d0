/*
 * Keeps in-memory bookkeeping for each tenant and starts crawlers for both full runs and
 * event-driven runs. KnownTenantsMap holds one connection state per tenant; a state is created
 * lazily on first use and replaced whole when a token-created or external-system-updated event
 * arrives. RunningFullCrawlsMap allows at most one full crawl per tenant at a time.
 * RunningElementsChangedCrawlsMap holds a task dictionary per tenant that is handed to every
 * crawler of that tenant, so running element-change work can be counted. Every state shares one
 * Polly registry built from configuration, and its retry policies wrap the tenant-info lookup that
 * must succeed before any crawl begins.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Polly;
using Polly.Registry;
using Serilog;
using Evvitor.Service.Core.ConfigStore;
using Evvitor.Service.Core.Data;
using Evvitor.Service.Core.Events;
using Evvitor.Service.Core.EvvitorApi;
using Evvitor.Service.Evrolix.EvvitorConnection;
using Evvitor.Service.EvrolixApi.Services;

namespace Evvitor.Service.Evrolix.Crawler
{
    public sealed class CrawlersService
    {
        /// <summary>
        /// Default retry count, used when the configuration value is missing or outside 1..10.
        /// </summary>
        public const int COUNT_RETRIES_FOR_API_REQUESTS = 5;
        /// <summary>
        /// Default delay between retries in seconds, used when the configuration value is missing
        /// or outside 1..10.
        /// </summary>
        public const int TIME_IN_SECONDS_TO_WAIT_BETWEEN_API_REQUEST_RETRIES = 1;

        #region Crawlers Service Factory

        private readonly IClientCertificateProvider _clientCertificateProvider;
        /// <summary>
        /// Builds a crawler for a tenant's connection state. It is called once for each full crawl
        /// attempt and once for each change event.
        /// </summary>
        private readonly Func<EvvitorConnectionState, IClientCertificateProvider, CrawlerBase> _crawlerFactoryFunc;
        /// <summary>
        /// Produces a fresh custom-settings object for each connection state that is created.
        /// </summary>
        private readonly Func<CustomSettingsBase> _customSettingsFactoryFunc;
        /// <summary>
        /// Shared by every connection state created with it, so all tenants retry with the same
        /// count and delay.
        /// </summary>
        private readonly PolicyRegistry _policyRegistry;

        public CrawlersService(IConfiguration configuration, IConfigStore configStore,
            IClientCertificateProvider clientCertificateProvider,
            Func<EvvitorConnectionState, IClientCertificateProvider, CrawlerBase> crawlerFactoryFunc,
            Func<CustomSettingsBase> customSettingsFactoryFunc)
        {
            {
                var countRetriesOnFailingHttpCalls = configuration.GetValue<int?>("CountRetriesOnFailingWebRequests") ?? COUNT_RETRIES_FOR_API_REQUESTS;
                var secondsToWait = configuration.GetValue<int?>("SecondsToWaitBetweenWebRequestRetries") ?? TIME_IN_SECONDS_TO_WAIT_BETWEEN_API_REQUEST_RETRIES;
                // A missing key falls back to the default without a warning. A present value
                // outside 1..10, for example 0 or 15, is reset to 5 and logged.
                if (countRetriesOnFailingHttpCalls is <= 0 or > 10)
                {
                    countRetriesOnFailingHttpCalls = COUNT_RETRIES_FOR_API_REQUESTS;
                    Log.Warning($"Configuration value for 'CountRetriesOnFailingWebRequests' is out-of-range, set to '{countRetriesOnFailingHttpCalls}'");
                }

                if (secondsToWait is <= 0 or > 10)
                {
                    secondsToWait = TIME_IN_SECONDS_TO_WAIT_BETWEEN_API_REQUEST_RETRIES;
                    Log.Warning($"Configuration value for 'SecondsToWaitBetweenWebRequestRetries' is out-of-range, set to '{secondsToWait}'");
                }

                // Setting the "IAsyncPolicy" and "ISyncPolicy" entries replaces whatever the
                // default factory stored under those keys. With the defaults, a failing call is
                // tried 6 times in total, waiting 1 second between attempts.
                _policyRegistry = EvvitorConnectionState.PolicyRegistryDefaultFactory();
                _policyRegistry["IAsyncPolicy"] = (IAsyncPolicy)Policy
                    .Handle<Exception>()
                    .WaitAndRetryAsync(countRetriesOnFailingHttpCalls, _ => TimeSpan.FromSeconds(secondsToWait));
                _policyRegistry["ISyncPolicy"] = (ISyncPolicy)Policy
                    .Handle<Exception>()
                    .WaitAndRetry(countRetriesOnFailingHttpCalls, _ => TimeSpan.FromSeconds(secondsToWait));
            }

            _customSettingsFactoryFunc = customSettingsFactoryFunc;
            _crawlerFactoryFunc = crawlerFactoryFunc;
            ConfigStore = configStore;
            // All three maps are concurrent because controllers, event handlers and background
            // tasks touch them from different threads.
            KnownTenantsMap = new ConcurrentDictionary<Guid, EvvitorConnectionState>();
            RunningFullCrawlsMap = new ConcurrentDictionary<Guid, CrawlerBase>();
            RunningElementsChangedCrawlsMap = new ConcurrentDictionary<Guid, ConcurrentDictionary<Guid, Task>>();
            _clientCertificateProvider = clientCertificateProvider;
        }

        public IConfigStore ConfigStore { get; }

        /// <summary>
        /// Maps tenant id to its current connection state.
        /// </summary>
        public ConcurrentDictionary<Guid, EvvitorConnectionState> KnownTenantsMap { get; }

        /// <summary>
        /// Maps tenant id to that tenant's running element-change tasks, keyed by task id.
        /// </summary>
        public ConcurrentDictionary<Guid, ConcurrentDictionary<Guid, Task>> RunningElementsChangedCrawlsMap { get; }

        /// <summary>
        /// Present only while a full crawl runs. The entry is removed in TryStartBulkCrawlAsync's
        /// finally block.
        /// </summary>
        public ConcurrentDictionary<Guid, CrawlerBase> RunningFullCrawlsMap { get; }

        public static CrawlersService Factory<TCustomSettings, TCrawler>(IConfiguration configuration, IConfigStore store, IClientCertificateProvider clientCertificateProvider,
            Func<EvvitorConnectionState, IClientCertificateProvider, CrawlerBase> crawlerFactoryFunc = null)
            where TCustomSettings : CustomSettingsBase, new()
            where TCrawler : CrawlerBase
        {
            // The default factory creates TCrawler through reflection, passing the connection
            // state as the only constructor argument and ignoring the certificate provider.
            // TCrawler therefore needs a public constructor that takes that state.
            crawlerFactoryFunc ??= (state, _) => (TCrawler)Activator.CreateInstance(typeof(TCrawler), state);

            return new CrawlersService(configuration, store, clientCertificateProvider, crawlerFactoryFunc, () => new TCustomSettings());
        }

        #endregion

        public void AddEvvitorConnectionState(TokenCreatedEvent tokenCreated)
        {
            // The storage id must be present, otherwise the Value access on the next line throws.
            // The add and update branches both build a new state, so a new token always replaces
            // the tenant's previous state.
            var tenantId = tokenCreated.Data.Storage.Id;
            KnownTenantsMap.AddOrUpdate(
                tenantId!.Value,
                _ => new EvvitorConnectionState(ConfigStore, tokenCreated, _customSettingsFactoryFunc, null, _policyRegistry),
                (_, __) => new EvvitorConnectionState(ConfigStore, tokenCreated, _customSettingsFactoryFunc, null, _policyRegistry)
            );

            // Fire-and-forget: the lambda blocks a thread-pool thread for 2 seconds before trying
            // to crawl. Failures are only logged, and a crawl already running for the tenant makes
            // TryStartBulkCrawlAsync return false.
            Task.Factory.StartNew(async () => {
                Thread.Sleep(2_000);
                try
                {
                    await TryStartBulkCrawlAsync(tenantId!.Value);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"{tenantId}: Crawl after token creation could not start");
                }
            });
        }

        public void CrawlOverChangedElementsTriggeredByEvent(Guid tenantId, ElementCollection elements)
        {
            var state = KnownTenantsMap.GetOrAdd(tenantId, _ => new EvvitorConnectionState(ConfigStore, tenantId, _customSettingsFactoryFunc, null, _policyRegistry));

            // The synchronous retry policy wraps a blocking Result call, so the caller's thread is
            // held through every retry. Once retries are used up, the exception reaches the
            // caller.
            var tenantInfo = state.SyncRetryPolicy.Execute(() => state.RecallGetTenantInfoAsync().Result);
            if (!tenantInfo.IsValid)
            {
                Log.Error($"{tenantId}: Cannot connect to Evvitor for getting tenant info data: {state.ErrorState} (Event)");
                return;
            }

            CrawlerBase crawler = null;
            var crawlingTasksForTenant = RunningElementsChangedCrawlsMap.GetOrAdd(tenantId, (_) => new ConcurrentDictionary<Guid, Task>());
            // Each event gets a fresh crawler that is never stored in RunningFullCrawlsMap. Event
            // crawls can therefore run alongside a full crawl and alongside each other, all
            // sharing the tenant's task dictionary.
            crawler = _crawlerFactoryFunc(state, _clientCertificateProvider);

            // Blocks until the crawler has handled the changed elements.
            crawler.ElementsChangedTriggeredByEventAsync(crawlingTasksForTenant, elements).Wait();
        }

        public IEnumerable<CrawlingState> GetCrawlState()
        {
            // The iterator is lazy, so the maps are read when the caller enumerates, not when the
            // method is called. A tenant with a full crawl in progress reports the crawler's own
            // connection state and elapsed time, which CrawlingState shows as "Running".
            foreach (var state in KnownTenantsMap.Values)
            {
                var countElementsChangedCrawlsRunning = RunningElementsChangedCrawlsMap.TryGetValue(state.TenantId, out var runningTasks) ? runningTasks.Count : 0;
                if (RunningFullCrawlsMap.TryGetValue(state.TenantId, out var crawler))
                {
                    yield return new CrawlingState(crawler.ConnectionState, countElementsChangedCrawlsRunning, crawler.StopWatch.Elapsed);
                }
                else
                {
                    yield return new CrawlingState(state, countElementsChangedCrawlsRunning);
                }
            }
        }

        public void RemoveEvvitorConnectionState(Guid tenantId)
        {
            // When the tenant is unknown, a temporary state without a policy registry is built
            // only so that its stored data can be removed.
            if (!KnownTenantsMap.TryRemove(tenantId, out var state))
            {
                state = new EvvitorConnectionState(ConfigStore, tenantId, _customSettingsFactoryFunc, null, null);
            }

            state.RemoveFromStore(ConfigStore);
        }

        public async Task<bool> TryStartBulkCrawlAsync(Guid tenantId)
        {
            var logger = Log.Logger;
            var state = KnownTenantsMap.GetOrAdd(tenantId, _ => new EvvitorConnectionState(ConfigStore, tenantId, _customSettingsFactoryFunc, null, _policyRegistry));
            
            // The tenant info must be valid before a crawl is registered, so a tenant that cannot
            // be reached never occupies a RunningFullCrawlsMap entry.
            var tenantInfo = await state.AsyncRetryPolicy
                .ExecuteAsync(async () => await state.RecallGetTenantInfoAsync());
            if (!tenantInfo.IsValid)
            {
                logger.Error($"{tenantId}: Cannot connect to Evvitor for getting tenant info data: {state.ErrorState} (Full-fetch)");
                return false;
            }

            // Concurrent callers may all run the factory; only the one whose crawler was stored crawls.
            CrawlerBase created = null;
            var crawler = RunningFullCrawlsMap.GetOrAdd(tenantId, _ =>
            {
                created = _crawlerFactoryFunc(state, _clientCertificateProvider);
                return created;
            });

            // If another call's crawler was already stored, this call's factory either never ran,
            // leaving created null, or its result was discarded. In both cases the references
            // differ.
            if (crawler != created)
            {
                logger.Warning($"{tenantId}: Crawling session is already running");
                return false;
            }

            try
            {
                // The same per-tenant dictionary used by event-driven crawls is passed in, so
                // GetCrawlState counts tasks from both kinds of crawl.
                var crawlingTasksForTenant = RunningElementsChangedCrawlsMap.GetOrAdd(tenantId, _ => new ConcurrentDictionary<Guid, Task>());
                return await crawler.CrawlDataAsync(crawlingTasksForTenant);
            }
            catch (Exception ex)
            {
                logger.Fatal(ex, $"{tenantId}: Unexpected exception during crawling occurred, stopping.");
                return false;
            }
            finally
            {
                logger.Information($"{tenantId}: Crawling finished after {crawler.StopWatch.Elapsed}'");
                // Runs on success, on a false result and on an exception alike, so a later call
                // can always start a new full crawl for the tenant.
                RunningFullCrawlsMap.TryRemove(tenantId, out crawler);
            }
        }

        public void UpdateEvvitorConnectionState(ExternalSystemUpdatedEvent updated)
        {
            var containedIn = updated.Data.Id.ToString();
            // Blocks on the store lookup for keys matching the updated system's id. Each matching
            // key is then mapped back to a tenant id.
            var storeKeys = ConfigStore.FindByValueAsync(containedIn).Result;
            foreach (var storeKey in storeKeys)
            {
                var tenantId = EvvitorConnectionState.TryGetTenantIdFromStoreKey(storeKey);
                if (!tenantId.HasValue)
                {
                    Log.Warning($"Storage-Key '{storeKey}' could not be translated to a valid tenant id, skipping update...");
                    continue;
                }

                try
                {
                    // The state is rebuilt whether or not the tenant is already known. A failure
                    // for one tenant is logged, and the remaining keys are still processed.
                    KnownTenantsMap.AddOrUpdate(tenantId.Value, (_) =>
                            new EvvitorConnectionState(
                                ConfigStore,
                                tenantId.Value,
                                updated,
                                _customSettingsFactoryFunc,
                                null,
                                _policyRegistry
                            ),
                            (_, __) =>
                                new EvvitorConnectionState(
                                    ConfigStore,
                                    tenantId.Value, updated,
                                    _customSettingsFactoryFunc,
                                    null,
                                    _policyRegistry)
                    );
                }
                catch (Exception exception)
                {
                    Log.Fatal(exception, $"Fatal error on updating data for tenant id '{tenantId.Value}'");
                }
            }
        }
    }
}
