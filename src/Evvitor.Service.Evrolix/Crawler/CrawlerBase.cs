using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using Evvitor.Service.Core.Data;
using Evvitor.Service.Core.EvvitorApi;
using Evvitor.Service.Evrolix.EvvitorConnection;
using Refit;

namespace Evvitor.Service.Evrolix.Crawler {

    /// <summary>
    /// The backend-crawler of this service, reads elements from the Evvitor REST API of an initialized connection,
    /// applies filters and emits events for Evrolix SyncService.
    /// </summary>
    /// <remarks>
    /// Create a crawler subclass instance and set the callback properties in the derived class constructor :
    /// <code>
    /// public CrawlerEventDriven(EvvitorConnectionState evvitorConnectionState) : base(evvitorConnectionState)
    /// {
    ///     CrawlElement = element => (element.Type == "Section");
    /// }
    /// </code>
    /// Now you can use one of the two public methods in crawler-session-mode in an evrolix-SyncService.
    /// </remarks>
    /// <seealso cref="CrawlDataAsync(ConcurrentDictionary{Guid, Task})"/>
    /// <seealso cref="ElementsChangedTriggeredByEventAsync(ConcurrentDictionary{Guid, Task}, ElementCollection)"/> 
    public abstract class CrawlerBase {
        /// <summary>
        /// The name of the default element facet-view.
        /// </summary>
        /// <seealso cref="DefaultElementFacetView"/> 
        public const string DEFAULT_ELEMENT_FACETVIEW_NAME = "detail";

        /// <summary>
        /// The name of the default crawling facet-view .
        /// </summary>
        /// <seealso cref="DefaultCrawlingFacetView"/> 
        public const string DEFAULT_CRAWLING_FACETVIEW_NAME = "reporting";

        /// <summary>
        /// The name of the facet-view which is used if no other was defined extra. 
        /// The default value is "reporting" if not passed in constructor, or <see cref="DEFAULT_CRAWLING_FACETVIEW_NAME"/>).
        /// </summary>
        /// <seealso cref="CrawlDataAsync(ConcurrentDictionary{Guid, Task})"/> 
        protected readonly string DefaultCrawlingFacetView;

        /// <summary>
        /// The name of the facet-view which is used for queries in <see cref="ElementsChangedTriggeredByEventAsync(ConcurrentDictionary{Guid, Task}, ElementCollection)"/>.
        /// The default value is "detail" if not passed in constructor, or <see cref="DEFAULT_ELEMENT_FACETVIEW_NAME"/>).
        /// </summary>
        /// <seealso cref="ElementsChangedTriggeredByEventAsync(ConcurrentDictionary{Guid, Task}, ElementCollection)"/>
        protected readonly string DefaultElementFacetView;
        
        /// <summary>
        /// The element read method query arguments for fetching content,children and attributes from evvitor server.
        /// </summary>
        /// <seealso cref="CrawlDataAsync(ConcurrentDictionary{Guid, Task})"/> 
        /// <seealso cref="ElementsChangedTriggeredByEventAsync(ConcurrentDictionary{Guid, Task}, ElementCollection)"/>
        protected readonly ElementsQueryArgs QueryArgs; 

        /// <summary>
        /// Creates a new crawler 
        /// </summary>
        /// <param name="evvitorConnectionState">A evvitorConnectionState ready for use</param>
        /// <param name="defaultCrawlingFacetView">The name of the default crawling facet-view. If <c>null</c> then <see cref="DEFAULT_CRAWLING_FACETVIEW_NAME"/> is used.</param>
        /// <param name="defaultElementFacetView">The name of the default element facet-view. If <c>null</c> then <see cref="DEFAULT_ELEMENT_FACETVIEW_NAME"/> is used.</param>
        /// <exception cref="ArgumentException">any parameter contains an invalid value</exception>
        /// <exception cref="ArgumentNullException"><paramref name="evvitorConnectionState"/> is <c>null</c></exception>
        protected CrawlerBase(EvvitorConnectionState evvitorConnectionState, string defaultCrawlingFacetView = null, string defaultElementFacetView = null) {
            // Only the connection state is checked here. Null facet-view names fall back to the
            // constants below and do not throw.
            ConnectionState = evvitorConnectionState ?? throw new ArgumentNullException(nameof(evvitorConnectionState));
            Logger = Serilog.Log.Logger;
            StopWatch = Stopwatch.StartNew();
            DefaultCrawlingFacetView = defaultCrawlingFacetView ?? DEFAULT_CRAWLING_FACETVIEW_NAME;
            DefaultElementFacetView = defaultElementFacetView ?? DEFAULT_ELEMENT_FACETVIEW_NAME;
            // These query arguments are shared by element listing and version reads. Content,
            // children and attributes are requested together, and children are needed for the
            // hierarchical walk.
            QueryArgs = ElementsQueryArgs.Create().IncludeContent().IncludeChildren().IncludeAttributes();
        }

        /// <summary>
        /// Gets the logger instance.
        /// </summary>
        /// <value>The logger instance.</value>
        public ILogger Logger { get; }

        /// <summary>
        /// Gets the connection state we are bound for REST connection.
        /// </summary>
        /// <value>The connection state instance.</value>
        public EvvitorConnectionState ConnectionState { get; }

        /// <summary>
        /// Gets the state of the ongoing optional stopwatch that can be used for verbose timing output.
        /// </summary>
        /// <seealso cref="CrawlDataAsync(ConcurrentDictionary{Guid, Task})"/> 
        /// <seealso cref="ElementsChangedTriggeredByEventAsync(ConcurrentDictionary{Guid, Task}, ElementCollection)"/> 
        public Stopwatch StopWatch { get; }

        /// <summary>
        /// Asynchronously crawls all data from nested facets, defined views, elements, element types, element children.
        /// </summary>
        /// <seealso cref="ElementsChangedTriggeredByEventAsync(ConcurrentDictionary{Guid, Task}, ElementCollection)"/>
        /// <returns><c>true</c> if data crawl is complete,<c>false</c> if not</returns>
        public async Task<bool> CrawlDataAsync(ConcurrentDictionary<Guid, Task> collection) {
            Exception catched = null;
            try {
                // The stopwatch is restarted for every run and stopped in finally, so its elapsed
                // time covers exactly the last session.
                StopWatch.Restart();
                // Both checks return false before OnEnteredCrawlData runs. OnLeavingCrawlData is
                // still called from finally, with a null exception.
                if (!ConnectionState.IsConnectionDataValid) {
                    Logger.Error($"Starting a crawl session, but no valid EvvitorUrl or ApiToken given");
                    return false;
                }
                if (!ConnectionState.IsStateValid) {
                    Logger.Error($"Starting a crawl session, but connection state is invalid: {ConnectionState.ErrorState}");
                    return false;
                }
                Logger.Information($"Crawling started for tenant database '{ConnectionState.RuntimeTenantInfo?.Tenant}'...");
                try {
                    // start of callback beginning with crawling
                    if (!OnEnteredCrawlData(ConnectionState)) {
                        Logger.Warning($"BeginCrawl-Hook inhibits further processing, exiting crawl session now");
                        return false;
                    }
                } catch (Exception e) {
                    catched = e;
                    Logger.Fatal(e, $"Fatal error inside OnEnteredCrawlData-callback, stopping further execution now");
                    return false;
                }

                #region main crawling

                // read the facets
                try {
                    // Failing to read the facet list is the only API error that aborts the whole
                    // crawl. Errors for a single facet, view or element list are logged, and the
                    // loop moves on.
                    var facetCollection = await ConnectionState.AsyncRetryPolicy.ExecuteAsync(async () => await ConnectionState.EvvitorApi.GetFacetsAsync());
                    Logger.Verbose($"Iterating over {facetCollection.Count} facets...");
                    foreach (var facet in facetCollection.Values) {
                        if (!OnFacetFilter(facet)) {
                            Logger.Verbose($"Skipping facet '{facet.Name}'");
                            continue;
                        }
                        Logger.Debug($"Facet '{facet.Name}'");
                        // iterate over views
                        try {
                            // A failure here skips only this facet; the remaining facets are still
                            // crawled.
                            var facetViews = await ConnectionState.AsyncRetryPolicy.ExecuteAsync(async () => await ConnectionState.EvvitorApi.GetViewsAsync(facet.Name));
                            Logger.Verbose($"\t Iterating over {facetViews.Count} facet-views...");
                            foreach (var view in facetViews.Values) {
                                if (!OnFacetViewFilter(view)) {
                                    Logger.Verbose($"\t Skipping facet-view '{view.Name}' in facet '{facet.Name}'");
                                    continue;
                                }
                                Logger.Debug($"\t Facet-view '{view.Name}' in facet '{facet.Name}'");
                                // iterate over element types 
                                try {
                                    var elementTypes = (await ConnectionState.AsyncRetryPolicy.ExecuteAsync(async () => await ConnectionState.EvvitorApi.GetElementTypesAsync(facet.Name, view.Name))).Values;
                                    // A false result skips the element query for this view. If
                                    // reading the types throws, the error is only logged and the
                                    // elements of the view are still read below.
                                    if (!OnElementTypesReceivedFilter(elementTypes)) {
                                        // This continue moves on to the next view of the same
                                        // facet.
                                        continue;
                                    }
                                } catch (ApiException e) {
                                    Logger.Error(e, $"\t\tCannot read element types for view '{view.Name}' and facet '{facet.Name}' from EvvitorRestApi, skipping it... (called: {e.HttpMethod} '{e.Uri}')");
                                } catch (Exception e) {
                                    Logger.Error(e, $"\t\tCannot read element types for view '{view.Name}' and facet '{facet.Name}' from EvvitorRestApi, skipping it...");
                                }
                                // iterate over elements
                                try {
                                    var elements = await ConnectionState.AsyncRetryPolicy.ExecuteAsync(async () => await ConnectionState.EvvitorApi.GetElementsAsync(facet.Name, view.Name, QueryArgs));
                                    // An empty result skips the view without calling any filter or
                                    // callback.
                                    if (elements.Count == 0) {
                                        continue;
                                    }
                                    // Hierarchical views are walked through the children of each
                                    // element. Flat views are passed straight to filtering with a
                                    // null state.
                                    if (view.IsHierarchical) {
                                        await ReadElementsRecursiveAsync(collection, facet.Name, view.Name, elements);
                                        continue;
                                    }

                                    await CheckFilterOnElementsAsync(collection, elements, facet.Name, view.Name, null);
                                } catch (ApiException e) {
                                    Logger.Error(e, $"\t\tCannot read elements for view '{view.Name}' and facet '{facet.Name}' from EvvitorRestApi, skipping it... (called: {e.HttpMethod} '{e.Uri}')");
                                } catch (Exception e) {
                                    Logger.Error(e, $"\t\tCannot read elements for view '{view.Name}' and facet '{facet.Name}' from EvvitorRestApi, skipping it...");
                                }
                            }
                        } catch (ApiException e) {
                            Logger.Error(e, $"\tCannot read views for facet '{facet.Name}' from EvvitorRestApi, skipping it... (called: {e.HttpMethod} '{e.Uri}')");
                        } catch (Exception e) {
                            Logger.Error(e, $"\tCannot read views for facet '{facet.Name}' from EvvitorRestApi, skipping it...");
                        }
                    }
                } catch (ApiException e) {
                    // Stop further processing.
                    catched = e;
                    Logger.Error(e, $"Cannot read facets from EvvitorRestApi, stopping... (called: {e.HttpMethod} '{e.Uri}')");
                    return false;
                } catch (Exception e) {
                    // Unknown error, like a parsing-error from Refit
                    catched = e;
                    Logger.Error(e, $"Fatal error occurred during full-fetch, stopping...");
                    return false;
                }

                #endregion

                // True means the walk finished, even when single facets, views or elements were
                // skipped on logged errors.
                return true;
            } finally {
                // The leaving hook runs on every exit path, including early returns. An exception
                // it throws is logged and not rethrown, so it cannot replace the method's result.
                try {
                    OnLeavingCrawlData(catched);
                } catch (Exception e) {
                    Logger.Fatal(e, $"Fatal error inside OnLeavingCrawlData-callback, stopping further execution now");
                }
                // ready for second run
                StopWatch.Stop();
            }
        }

        protected static string GetVersionFromElement(Element element) {
                    // The two attribute strings are joined with a dot, so majorVersion "3" and
                    // minorVersion "1" give "3.1". A missing attribute that yields null is
                    // concatenated as an empty string, so two missing values give ".".
                    return element.GetAttributeValue<string>("majorVersion", CultureInfo.InvariantCulture.LCID) + "." +
                           element.GetAttributeValue<string>("minorVersion");
                } 
        
        /// <summary>
        /// Asynchronously performs action based on elements which have been changed for some reason, triggered by a specific event from the Evvitor webhook.
        /// </summary>
        /// <remarks>
        /// Changing means modifying existing elements, adding new ones or removing deprecated ones,
        /// but also the simple notification from Evvitor if a single element changed it's state (publishing,deleting, etc.).
        /// Creates a new element and uses one of the event callbacks also used in <see cref="CrawlDataAsync(ConcurrentDictionary{Guid, Task})"/>,
        /// determined by the Evvitor event source.
        /// </remarks>
        /// <seealso cref="CrawlDataAsync(ConcurrentDictionary{Guid, Task})"/>
        /// <param name="collection">collection of synchronizing tasks</param>
        /// <param name="elements">Elements provided from webhook</param>
        public async Task ElementsChangedTriggeredByEventAsync(ConcurrentDictionary<Guid, Task> collection, ElementCollection elements) {
            // Unlike a crawl, an invalid state only logs a warning, and neither hook is called.
            if (!ConnectionState.IsStateValid) {
                Logger.Warning($"Event 'Elements have changed' but connection-state is invalid: {ConnectionState.ErrorState}. Stopping further processing.");
                return;
            }
            Logger.Information("Event 'Elements have changed' triggered");
            // simple callback to user-land
            var state = OnEnteredElementsChangedTriggeredByEvent(elements);
            // use full version check path.
            await CheckFilterOnElementsAsync(collection, elements, null, DefaultElementFacetView, state);
            // simple callback to user-land
            OnLeavingElementsChangedTriggeredByEvent(state);

            Logger.Information("Event 'Elements have changed' done");
        }

        /// <summary>
        /// Crawler callback called for each Evvitor element found either during a crawl (see <see cref="CrawlDataAsync(ConcurrentDictionary{Guid, Task})"/>)
        /// or function call <see cref="ElementsChangedTriggeredByEventAsync(ConcurrentDictionary{Guid, Task}, ElementCollection)"/>.
        /// </summary>
        /// <param name="element">element filled with data from Evvitor REST API call</param>
        /// <param name="elementVersions">element versions filled with data from Evvitor REST API call</param>
        /// <param name="facetName">name of the facet the element belongs to</param>
        /// <param name="facetViewName">name of the facet-view used for the query</param>
        /// <param name="state">Returned from <see cref="OnEnteredElementsChangedTriggeredByEvent(ElementCollection)"/>.</param>
        public virtual void OnElementWithVersions(Element element, ElementCollection elementVersions, string facetName, string facetViewName, object state) { }

        /// <summary>
        /// Crawler callback, called when crawling starts
        /// </summary>
        /// <param name="state">the connection state used for crawling</param>
        /// <returns><c>true</c> if crawling is permitted, <c>false</c> to cancel crawling</returns>
        public virtual bool OnEnteredCrawlData(EvvitorConnectionState state) { return true;  }
        
        /// <summary>
        /// Crawler callback, called before the filter function was called, can be used to set up things like thread-safe collection to use in further callbacks.
        /// </summary>
        /// <param name="elements">elements given with Elements-Changed callback</param>
        /// <returns>a state object passed to the further callbacks</returns>
        public virtual object OnEnteredElementsChangedTriggeredByEvent(ElementCollection elements) {
            // Null is the default state, and it is the same value full crawls pass to
            // OnElementWithVersions.
            return null;
        }

        /// <summary>
        /// Crawler callback, called before the <see cref="ElementsChangedTriggeredByEventAsync(ConcurrentDictionary{Guid, Task}, ElementCollection)"/>
        /// function terminates, can be used to clean up things.
        /// </summary>
        /// <param name="state">the state which is returned with <see cref="OnEnteredElementsChangedTriggeredByEvent(ElementCollection)"/></param>
        public virtual void OnLeavingElementsChangedTriggeredByEvent(object state) {}
        
        /// <summary>
        /// Crawler callback, called just before the <see cref="CrawlDataAsync(ConcurrentDictionary{Guid, Task})">CrawlData-Function</see> gets terminated.
        /// </summary>
        /// <param name="exceptionIfCatched"></param>
        public virtual void OnLeavingCrawlData(Exception exceptionIfCatched) { }

        /// <summary>
        /// Crawler callback called for each sync-able element with id read from evvitor as parameter
        /// </summary>
        /// <param name="element">The element to filter</param>
        /// <returns><c>true</c> if the crawler should process the element, <c>false</c> if ignored</returns>
        public virtual bool OnElementFilter(Element element) { return true; }

        /// <summary>
        /// Crawler callback called for each facet-view found during crawl before reading the whole element-types as parameter.
        /// </summary>
        /// <param name="elementTypes">The element-types to filter</param>
        /// <returns><c>true</c> to proceed with the element-types, otherwise <c>false</c>.</returns>
        public virtual bool OnElementTypesReceivedFilter(List<ElementType> elementTypes) { return true; }

        /// <summary>
        /// Crawler callback called for each Facet found during crawl.
        /// </summary>
        /// <param name="facet">The Facet to read views from.</param>
        /// <returns><c>true</c> if the crawler should process the Facet, <c>false</c> if ignored</returns>
        public virtual bool OnFacetFilter(Facet facet) { return true; }

        /// <summary>
        /// Crawler callback called for each facet-view found during crawl.
        /// </summary>
        /// <param name="facetView">The facet-facetView to filter.</param>
        /// <returns><c>true</c> if the crawler should process the facet-facetView, <c>false</c> if ignored</returns>
        public virtual bool OnFacetViewFilter(FacetView facetView) { return true; }

        /// <summary>
        /// Factory method to retrieve custom settings from connection state (which is loaded from Evvitor config-store).
        /// </summary>
        /// <typeparam name="TCustomSettings">The type of the custom settings, derived from <see cref="CustomSettingsBase"/>.</typeparam>
        /// <returns>The custom settings instance</returns>
        protected TCustomSettings GetCustomSettings<TCustomSettings>() where TCustomSettings : CustomSettingsBase{
            // The settings instance comes from the connection state, so all crawlers sharing that
            // state read the same configuration.
            return ConnectionState.GetSettings<TCustomSettings>();
        }

        /// <summary>
        /// Asynchronously runs filter tests (via callback defined event handlers) for a single Evvitor element.
        /// </summary>
        protected async Task CheckFilterOnElementAsync(Element element, string facetName, string facetViewName, object state) {
            var id = element.Id.ToString();

            // An explicit facet name wins; otherwise the facet stored on the element is used.
            // During event handling, facetName is null, so the element's own facet decides.
            var facet = facetName ?? element.FacetName;   // prefer the user provided argument for speed, but the from-Evvitor-element-extracted is just fine.
            // The passed facet-view name is overwritten on purpose. Versions are always read
            // through DefaultElementFacetView, whatever view was crawled. The overwritten value is
            // also the one handed to OnElementWithVersions.
            facetViewName = DefaultElementFacetView;      // this function always uses the single-element-version.
            // Each element costs one versions request under the retry policy. Exceptions that
            // remain after the retries reach the caller of CheckFilterOnElementsAsync.
            var elementCollection = await ConnectionState.AsyncRetryPolicy.ExecuteAsync(async () => await ConnectionState.EvvitorApi.GetVersionsAsync(facet, facetViewName, id, QueryArgs));
            OnElementWithVersions(element, elementCollection, facet, facetViewName, state);
        }
        
        protected async Task CheckFilterOnElementsAsync(ConcurrentDictionary<Guid, Task> collection, ElementCollection elementCollection, string facetName, string facetViewName, object state) {
            // Elements rejected by OnElementFilter are dropped here before any version request is
            // made. The filter runs once per element, and the list is materialized so it is not
            // evaluated again during the awaits.
            var elements = elementCollection.Elements.Where<Element>(OnElementFilter).ToList();

            foreach (var filteredElement in elements) {
                var processed = false;

                // some versions might already be in processing in downstream
                do {
                    // GetOrAdd hands back the task already stored for this id when another crawl
                    // or event is still syncing the same element. That foreign task is awaited,
                    // and the loop repeats until this call's own delegate has run. The delegate
                    // sets processed, so a busy element is processed again after the earlier run
                    // ends rather than being skipped.
                    await collection.GetOrAdd(filteredElement.Id.GetValueOrDefault(), async id => {
                        try {
                            await CheckFilterOnElementAsync(filteredElement, facetName ?? filteredElement.FacetName, facetViewName, state);
                        } finally {
                            // The entry is removed in finally, so a failed version fetch still
                            // frees the id. Without this, later waiters would keep getting the
                            // finished task and never add their own.
                            collection.TryRemove(filteredElement.Id.GetValueOrDefault(), out var _);
                            // Processed is set only inside this delegate. Awaiting a task that
                            // another caller stored leaves it false and forces another pass.
                            processed = true;
                        }
                    });
                } while (!processed);
            }
        }

        protected async Task ReadElementsRecursiveAsync(ConcurrentDictionary<Guid, Task> collection, string facetName, string facetViewName, ElementCollection elements) {
            // Any failure inside this subtree is logged and swallowed. Children of this level not
            // yet visited are then skipped, while sibling subtrees handled by the caller continue.
            try {
                // The current level is filtered and synced before its children are fetched, so
                // parents are always handed downstream before their descendants.
                await CheckFilterOnElementsAsync(collection, elements, facetName, facetViewName, null);

                foreach (var element in elements.Elements) {
                    foreach (var child in element.Children) {
                        var id = child.Id.ToString();
                        var facet = facetName ?? child.FacetName;
                        // Children are read with the crawled view when one is given, falling back
                        // to DefaultElementFacetView only when facetViewName is null. QueryArgs ask
                        // for their children too, so the walk goes on below them.
                        var facetView = facetViewName ?? DefaultElementFacetView;
                        var childElements = await ConnectionState.AsyncRetryPolicy.ExecuteAsync(async () => await ConnectionState.EvvitorApi.GetElementAsync(facet, facetView, id, QueryArgs));
                        // The recursion ends when a child lookup returns no elements. It has no
                        // depth limit, so a cycle in the children would not end.
                        if (childElements.Count > 0) {
                            // The original facetName and facetViewName are passed on, not the
                            // resolved ones, so each child level resolves its own fallbacks again.
                            await ReadElementsRecursiveAsync(collection, facetName, facetViewName, childElements);
                        }
                    }
                }
            } catch (Exception e) {
                Logger.Error(e, $"\t\tCannot read elements for view '{facetViewName}' and facet '{facetName}' from EvvitorRestApi, skipping");
            }
        }
    }
}
