using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using Refit;
using Serilog;
using Serilog.Events;
using Evvitor.Service.Core.Data;
using Evvitor.Service.Evrolix.Crawler;
using Evvitor.Service.Evrolix.EvvitorConnection;
using Evvitor.Service.EvrolixApi;
using static Evvitor.Service.EvrolixApi.Body;
using Evvitor.Service.EvrolixApi.Services;

namespace Evvitor.Service.Evrolix
{
    public class EvrolixIndexer : CrawlerBase
    {
        #region Fields

        private const string DEFAULTVIEW = "detail";
        public const string EVROLIX_ACLALLOW_DEFAULT = "S-1-1-0";
        public const string EVROLIX_INDEXNAME_DEFAULT = "evvitorIndex";
        public const int EVROLIX_LIST_SIZE = 25;
        private const string SEARCH_FACET_LIST_VIEW_NAME = "searchResults";
        private const string SEARCH_FACET_NAME = "search";
        private readonly HashSet<Guid> _currentlyHandledEvvitorElements;
        private readonly IEvrolixConverterApi _evrolixConverterApi;

        private readonly Dictionary<string, DocumentId> _evrolixDocumentsExpectedToBeSentOnFullFetch;
        private readonly IEvrolixIndexerApi _evrolixIndexerApi;
        private readonly IEvrolixSearchApi _evrolixSearchApi;
        private readonly EvrolixSettings _settings;
        private readonly object _sync;
        private string _aclAllowString;
        private Dictionary<string, ElementProperty> _attributesToPut;
        private string _indexName;
        private int _evrolixSearchResultListSize;
        private volatile bool _isCrawlSessionCurrentlyRunning;

        #endregion

        #region Constructors and initializers

        /// <summary>
        ///     Initializes a new instance of the <see cref="EvrolixIndexer" /> class.
        /// </summary>
        /// <param name="evvitorConnectionState">The EvvitorCMS connection state.</param>
        /// <param name="clientCertificateProvider">The supplier for the client-specific security certificate.</param>
        public EvrolixIndexer(EvvitorConnectionState evvitorConnectionState, IClientCertificateProvider clientCertificateProvider) : this(evvitorConnectionState, null, null, null, clientCertificateProvider) { }

        /// <summary>
        ///     Initializes a new instance of the <see cref="EvrolixIndexer" /> class.
        /// </summary>
        /// <param name="evvitorConnectionState">The EvvitorCMS connection state.</param>
        /// <param name="evrolixIndexerApi">The evrolix indexer API.</param>
        /// <param name="evrolixSearchApi">The evrolix search API.</param>
        /// <param name="evrolixConverterApi">The evrolix converter API.</param>
        /// <param name="clientCertificateProvider">The supplier for the client-specific security certificate.</param>
        public EvrolixIndexer(EvvitorConnectionState evvitorConnectionState, IEvrolixIndexerApi evrolixIndexerApi, IEvrolixSearchApi evrolixSearchApi, IEvrolixConverterApi evrolixConverterApi, IClientCertificateProvider clientCertificateProvider)
            : base(evvitorConnectionState) {
            var x509 = clientCertificateProvider?.GetClientCertificate();
            _settings = evvitorConnectionState.GetSettings<EvrolixSettings>();
            _evrolixIndexerApi = evrolixIndexerApi ?? EvrolixApiService.GetEvroLixIndexerApi(_settings.EvrolixIndexUrl.ToString(), _settings.EvrolixLicenseKey, x509, DumpRequestData);
            _evrolixSearchApi = evrolixSearchApi ?? EvrolixApiService.GetEvroLixSearchApi(_settings.EvrolixSearchUrl.ToString(), _settings.EvrolixLicenseKey, x509, DumpRequestData);
            _evrolixConverterApi = evrolixConverterApi ?? EvrolixApiService.GetEvroLixConverterApi(_settings.EvrolixConverterUrl.ToString(), _settings.EvrolixLicenseKey, x509, DumpRequestData);
            EvrolixStateInfo = new Dictionary<string, string>();
            _currentlyHandledEvvitorElements = new HashSet<Guid>();
            _evrolixDocumentsExpectedToBeSentOnFullFetch = new Dictionary<string, DocumentId>();
            _sync = new object();
            _evrolixSearchResultListSize = EVROLIX_LIST_SIZE;
            _aclAllowString = EVROLIX_ACLALLOW_DEFAULT;
            _indexName = EVROLIX_INDEXNAME_DEFAULT;
        }

        #endregion


        #region Properties

        /// <summary>
        ///     Gets or sets the ACL-string to be used specifying who has access to the index.
        /// </summary>
        /// <value>
        ///     The ACL-string; "S-1-1-0" is default.
        /// </value>
        public string AclAllowString {
            get => _aclAllowString;
            set {
                // Blank values are ignored, so a missing configuration entry leaves the default
                // SID in place.
                if (!string.IsNullOrWhiteSpace(value)) {
                    _aclAllowString = value.Trim();
                }
            }
        }

        /// <summary>
        ///     Gets the attribute types to be indexed. The result is cached after the first call.
        /// </summary>
        /// <value>
        ///     The attribute filter for element attributes.
        /// </value>
        public Dictionary<string, ElementProperty> AttributesToPut {
            get {
                lock (_sync) {
                    // The attribute set is built once under the lock. If the element type request
                    // fails, the exception thrown by the builder escapes here and nothing is
                    // cached, so the next call tries again.
                    if (_attributesToPut == null) {
                        _attributesToPut = DetermineAttributeTypesToPut();
                    }
                }

                return _attributesToPut;
            }
        }

        /// <summary>
        ///     Gets or sets the index name to be used in Evrolix documents.
        /// </summary>
        /// <value>
        ///     The index name.
        /// </value>
        public string IndexName {
            get => _indexName;
            set {
                if (!string.IsNullOrWhiteSpace(value)) {
                    _indexName = value;
                }
            }
        }

        /// <summary>
        ///     Gets the count of evrolix search results in a single result page e.g. for query requests
        /// </summary>
        /// <value>
        ///     The size of the evrolix search result list.
        /// </value>
        public int EvrolixSearchResultListSize {
            get => _evrolixSearchResultListSize;
            private set {
                // Values outside 1 to 4095, including the 0 that configuration returns when the
                // setting is missing, are ignored and the default of 25 is kept.
                if (value > 0 && value < 4096) {
                    _evrolixSearchResultListSize = value;
                }
            }
        }

        /// <summary>
        ///     Gets the validation state information for all Evrolix search instances based on the TenantID known for this
        ///     connector instance.
        /// </summary>
        public Dictionary<string, string> EvrolixStateInfo { get; }

        /// <summary>
        ///     Gets a value indicating whether this instance is crawl session/indexing is currently being performed.
        /// </summary>
        /// <value>
        ///     <c>true</c> if in progress/busy; otherwise, <c>false</c>.
        /// </value>
        public bool IsCrawlSessionCurrentlyRunning { get => _isCrawlSessionCurrentlyRunning; private set => _isCrawlSessionCurrentlyRunning = value; }

        #endregion

        #region Methods

        /// <summary>
        ///     Dumps request headers and data.
        /// </summary>
        /// <param name="request">The request.</param>
        public static void DumpRequestData(HttpRequestMessage request) {
            if (Log.IsEnabled(LogEventLevel.Verbose)) {
                try {
                    // Blocks on the request body, and does so only when verbose logging is on.
                    var data = request.Content?.ReadAsStringAsync().Result ?? string.Empty;
                    var iMethodPos = request.RequestUri.Query.LastIndexOf("method=", StringComparison.Ordinal);
                    Log.Verbose($"Refit.WebRequest '{(iMethodPos > 0 ? request.RequestUri.Query.Substring(iMethodPos) : "UNKNOWN")}'");
                    Log.Verbose($"  HTTP-{request.Method} '{request.RequestUri}'");
                    Log.Verbose($"  [Body: {data}]");
                } catch (Exception e) {
                    Log.Error(e, "Error on dumping HTTP request data");
                }
            }
        }

        /// <summary>
        ///     Factory method to create instance.
        /// </summary>
        /// <param name="evvitorConnectionState">The evvitor connection state.</param>
        /// <param name="configuration">The configuration for service settings.</param>
        /// <param name="clientCertificateProvider">The supplier for the client-specific security certificate.</param>
        public static EvrolixIndexer Factory(EvvitorConnectionState evvitorConnectionState, IConfiguration configuration, IClientCertificateProvider clientCertificateProvider) =>
            new EvrolixIndexer(evvitorConnectionState, clientCertificateProvider) {
                                                                   EvrolixSearchResultListSize = configuration.GetValue<int>(nameof(EvrolixSettings.EvrolixDefaultResultListSize)), IndexName = configuration.GetValue<string>(nameof(EvrolixSettings.EvrolixIndexName)),
                                                                   AclAllowString = configuration.GetValue<string>("EvrolixAclAllow")
                                                               };

        /// <summary>
        /// Decides whether a received element should be filtered for processing.
        /// </summary>
        /// <param name="element">The element which has been received.</param>
        public override bool OnElementFilter(Element element) => !(element.Type == null || !element.Type.EqualsToOneOf(_settings.FilterElementType));

        /// <summary>
        /// Processes received element types and determines whether it should be filtered from processing.
        /// </summary>
        /// <param name="elementTypes">The element types which has been received.</param>
        public override bool OnElementTypesReceivedFilter(List<ElementType> elementTypes) => elementTypes.Any(x => x.Key.EqualsToOneOf(_settings.FilterElementType));

        /// <summary>
        /// Gets called as result of the element filter from base class.
        /// </summary>
        /// <param name="element">The element which has been received.</param>
        /// <param name="elementVersions"> The element versions which has been received. </param>
        /// <param name="facetName"> The facet name, may be empty.</param>
        /// <param name="facetViewName"> The facet view name, may be empty. </param>
        /// <param name="state"> The state or null, if is crawl case. </param>
        public override void OnElementWithVersions(Element element, ElementCollection elementVersions, string facetName, string facetViewName, object state) {
            //as for now singular elements are being handled as Tuple#2 type; in case of crawl with runspec on system start the flag to just process handed over element
            //is missing or set to false, hence we cannot distinguish between event or crawl sole info
            var bHandleSingleElementOnly = state is bool b && b;
            // Crawl calls skip elements that an event has already handled in this session. Event
            // calls (state true) register the element so that a later crawl pass leaves it alone.
            lock (_sync) {
                if (!bHandleSingleElementOnly) {
                    if (_currentlyHandledEvvitorElements.Contains(element.Id.Value)) {
                        return;
                    }
                } else {
                    _currentlyHandledEvvitorElements.Add(element.Id.Value);
                }
            }

            if (Logger.IsEnabled(LogEventLevel.Verbose)) {
                Logger.Verbose($"\t\t Current '{element.Type}' with id '{element.Id}' and versionId '{element.VersionId}': '{new ElementVersion(element)}'; known versions: '{string.Join($"', '", elementVersions.Elements.Select(x => new ElementVersion(x)))}'");
            }

            List<EvrolixDocument> existingDocuments = null;
            // Only the event path loads the documents already indexed for this container. Whatever
            // is left in that list after the uploads below is deleted, because it no longer
            // matches a released version.
            if (bHandleSingleElementOnly) {
                var query = CreateQuery($"_raw.containerId:{element.Id}");
                existingDocuments = SearchDocuments(query);
            }

            // Only versions whose "isReleased" attribute, read with the invariant culture, is true
            // are indexed. Unreleased versions produce no documents, and on the event path their
            // existing documents end up deleted.
            var elementVersionsArray = elementVersions.Elements.Where(x => x.GetAttributeValue<bool>("isReleased", CultureInfo.InvariantCulture.LCID)).ToArray();
            var convertedEvrolixDocuments = new List<MappedEvrolixDocument>();
            foreach (var contextElement in elementVersionsArray) {
                Logger.Information($"\t\t Found valid/released '{contextElement.Type}', version {new ElementVersion(contextElement)}, id '{contextElement.Id}' and versionId '{contextElement.VersionId}'");
                var mappedEvrolixDocuments = CreateDocumentsAndSend(contextElement, null, facetName, facetViewName);
                convertedEvrolixDocuments.AddRange(mappedEvrolixDocuments);
                foreach (var contentElement in contextElement.Content) {
                    // OnElementFilter returns true for content of a filtered element type, and
                    // that content is skipped here. Only other content types are loaded and
                    // indexed as children.
                    if (OnElementFilter(contentElement)) {
                        continue;
                    }

                    var id = contentElement.Id.ToString();
                    var facet = facetName ?? contentElement.FacetName;
                    var facetView = facetViewName ?? DefaultElementFacetView;
                    ElementCollection fullContentElement = null;
                    try {
                        // A failed fetch only skips this content item, so the remaining content
                        // and versions are still processed.
                        fullContentElement = ConnectionState.SyncRetryPolicy.Execute(() => ConnectionState.EvvitorApi.GetElementAsync(facet, facetView, id).Result);
                    } catch (AggregateException ex) when (ex.InnerException is ApiException ae) {
                        Log.Fatal(ex, $"Could not access Evvitor by GetElementAsync-call, HTTP status code '{ae.StatusCode}', message is '{ae.Content}'");
                        continue;
                    }

                    if (fullContentElement.Count == 0) {
                        continue;
                    }

                    var contentElementToSend = fullContentElement.Elements[0];
                    // A child is sent only if at least one of its attributes is marked for
                    // indexing.
                    if (contentElementToSend.Attributes.Any(x => AttributesToPut.ContainsKey(x.Key))) {
                        //copy VersionURL as GotoURL in case of missing one on child element to cover detail URL as well
                        if (!contentElementToSend.Attributes.ContainsKey("gotoUrl") && contextElement.Attributes.TryGetValue("gotoUrl", out var gotoUrl)) {
                            contentElementToSend.Attributes.Add("gotoUrl", gotoUrl);
                        }

                        Logger.Debug($"\t\t   Sending content of type '{contentElementToSend.Type}' with id '{contentElementToSend.Id}'");
                        var subConvertedEvrolixDocuments = CreateDocumentsAndSend(contentElementToSend, contextElement, facetName, facetViewName);
                        convertedEvrolixDocuments.AddRange(subConvertedEvrolixDocuments);
                    }
                }
            }

            // The check is repeated after the slow fetch and convert work. If an event took over
            // this element in the meantime, the crawl results are dropped rather than uploaded
            // over the event's newer data.
            lock (_sync) {
                if (!bHandleSingleElementOnly) {
                    if (_currentlyHandledEvvitorElements.Contains(element.Id.Value)) {
                        return;
                    }
                }
            }

            foreach (var item in convertedEvrolixDocuments) {
                try {
                    ConnectionState.SyncRetryPolicy.Execute(() => _evrolixIndexerApi.IndexDocumentAsync(new Documents(item).ToString()).Wait());
                } catch (AggregateException ex) when (ex.InnerException is ApiException ae) {
                    Log.Fatal(ex, $"Could not access indexer to upload documents, HTTP status code '{ae.StatusCode}', message is '{ae.Content}'");
                }

                // Marks the id as sent. A null value keeps OnLeavingCrawlData from deleting this
                // document as obsolete, and the index entry is kept whether or not the upload
                // above succeeded.
                lock (_sync) {
                    _evrolixDocumentsExpectedToBeSentOnFullFetch[item.Id] = null;
                }
                existingDocuments?.RemoveAll(x => x.Id == item.Id);
            }

            if (existingDocuments?.Count > 0) {
                try {
                    ConnectionState.SyncRetryPolicy.Execute(() => _evrolixIndexerApi.DeleteDocumentAsync(new DocumentIds(existingDocuments)).Wait());
                } catch (AggregateException ex) when (ex.InnerException is ApiException ae) {
                    Log.Fatal(ex, $"Could not access indexer to delete documents, HTTP status code '{ae.StatusCode}', message is '{ae.Content}'");
                }
            }
        }

        /// <summary>
        /// Gets called as result of the element filter above.
        /// </summary>
        /// <param name="state">The EvvitorCMS connection state.</param>
        public override bool OnEnteredCrawlData(EvvitorConnectionState state) {
            // A second crawl that starts while one is running is refused. Clearing the shared
            // tracking state in the middle of a run would corrupt the obsolete-document list.
            if (_isCrawlSessionCurrentlyRunning) {
                return false;
            }

            _isCrawlSessionCurrentlyRunning = true;
            // The tracking state is reset before the index is loaded, so results from earlier
            // sessions cannot mark documents as sent.
            lock (_sync) {
                _evrolixDocumentsExpectedToBeSentOnFullFetch.Clear();
                _currentlyHandledEvvitorElements.Clear();
            }
            string json = null;
            try {
                json = ConnectionState.SyncRetryPolicy.Execute(() => _evrolixSearchApi.GetEvrolixSearchStateAsync().Result);
            } catch (AggregateException ex) when (ex.InnerException is ApiException ae) {
                Log.Fatal(ex, $"Could not access search state, HTTP status code '{ae.StatusCode}', message is '{ae.Content}'");
                // If the search state cannot be read, the crawl is refused and the running flag
                // stays true.
                return false;
            }

            var jo = JObject.Parse(json);
            EvrolixStateInfo.Clear();
            foreach (var item in jo) {
                EvrolixStateInfo[item.Key] = item.Value.ToString();
            }

            // Every indexed document for the tenant is loaded as an "expected" entry. Each entry
            // is set to null once it is sent, which leaves only obsolete entries at the end.
            CrawlEvrolixDocuments();
            return true;
        }

        /// <summary>
        /// Gets called as result of an event or an method if no sop- and sep operation is given.
        /// </summary>
        /// <param name="elements">The elements to receive.</param>
        public override object OnEnteredElementsChangedTriggeredByEvent(ElementCollection elements) => true;

        /// <summary>
        /// Decides whether a given facet-view should be filtered for processing.
        /// </summary>
        /// <param name="facetView">The facet view.</param>
        public override bool OnFacetViewFilter(FacetView facetView) => facetView.Name == DefaultCrawlingFacetView;

        /// <summary>
        /// Gets called as after crawl method from base class.
        /// </summary>
        /// <param name="exceptionIfCatched">The exception if there was one.</param>
        public override void OnLeavingCrawlData(Exception exceptionIfCatched) {
            // This count is taken before any removal, so the log shows the total number of
            // documents known to the index.
            var knownDocumentsBeforeRemoval = _evrolixDocumentsExpectedToBeSentOnFullFetch.Count;
            var deletedCount = 0;
            var obsoleteCount = 0;
            var block = 1;
            try {
                lock (_sync) {
                    // When the crawl failed, nothing is deleted. A partial crawl would otherwise
                    // make valid documents look obsolete.
                    if (exceptionIfCatched != null) {
                        return;
                    }

                    // Only entries that still hold the DocumentId loaded by
                    // CrawlEvrolixDocuments are left. Each is in the index but was never
                    // produced during this crawl, so it is deleted.
                    var queue = _evrolixDocumentsExpectedToBeSentOnFullFetch.Where(x => x.Value != null).Select(x => x.Value).ToList();
                    obsoleteCount = queue.Count;
                    Logger.Information($"Count of all known documents to Evrolix: {knownDocumentsBeforeRemoval}; thereof existing only in Evrolix: {obsoleteCount}");
                    while (queue.Count > 0) {
                        // Deletes are sent in blocks of at most 50 ids. For example, 120 obsolete
                        // documents take three requests of 50, 50 and 20.
                        var subQueue = queue.Take(50).ToArray();
                        try {
                            ConnectionState.SyncRetryPolicy.Execute(() => _evrolixIndexerApi.DeleteDocumentAsync(new DocumentIds(subQueue)).Wait());
                        } catch (AggregateException ex) when (ex.InnerException is ApiException ae) {
                            Log.Fatal(ex, $"Could not access indexer to delete documents, HTTP status code '{ae.StatusCode}', message is '{ae.Content}'");
                            // A failed block is dropped from the queue and the loop goes on with
                            // the next one; its documents stay in the index until a later crawl.
                            queue.RemoveRange(0, subQueue.Length);
                            block++;
                            continue;
                        }

                        deletedCount += subQueue.Length;
                        //and its sure now that we got an response without error so safely remove known documents
                        foreach (var item in subQueue) {
                            _evrolixDocumentsExpectedToBeSentOnFullFetch[item.Id] = null;
                            queue.Remove(item);
                        }

                        block++;
                    }
                }
            } catch (Exception ex) {
                Logger.Error(ex, $"Error occurred during deletion of {block}. block of obsolete Evrolix documents.");
            } finally {
                // The flag and the tracking state are always reset, even on error or an early
                // return, so the next crawl can start.
                lock (_sync) {
                    _currentlyHandledEvvitorElements.Clear();
                    _evrolixDocumentsExpectedToBeSentOnFullFetch.Clear();
                }
                _isCrawlSessionCurrentlyRunning = false;
                if (exceptionIfCatched == null) {
                    Logger.Information($"Deleted {deletedCount} out of {obsoleteCount} obsolete Evrolix documents.");
                }
            }
        }

        private List<MappedEvrolixDocument> AddLinkedItemsAsDocuments(Link[] linksArray, int lcid, MappedEvrolixDocument template) {
            var addedDocuments = new List<MappedEvrolixDocument>();
            // Conversion errors are logged and swallowed. The parent element's documents are still
            // indexed, and only the linked files that were converted before the failure are kept.
            try { //exceptions should not void parent Evvitor operation; and may be just occurred due to non-existent resources
                foreach (var link in linksArray) {
                    if (link.FullAddress != null && Uri.TryCreate(link.FullAddress, UriKind.Absolute, out var parsedUri)) {
                        // The converter document id is derived from the tenant, the template's
                        // version id and the LCID, so all links of one element and language share
                        // that id.
                        var documentId = MappedEvrolixDocument.GenerateDocumentIdForConverterAccess(ConnectionState.TenantId, template.EvvitorVersionId, lcid);
                        var downloadedEvrolixDocument = ConnectionState.SyncRetryPolicy.Execute(() => _evrolixConverterApi.ConvertLocationAsync(new Converter(documentId, parsedUri)).Result);
                        lock (_sync) {
                            // These fields belong only to the root document. Copying them into the
                            // documents made from linked files would overwrite the converted body
                            // and type.
                            var excludings = new string[] {
                                                              //these only need to be present to the root-level document
                                                              //and may not be overwritten by other derived & embedded items in links-attribute
                                                              "_str.body",
                                                              "_str.application",
                                                              "_str.mimetype"
                                                          };
                            foreach (var item in downloadedEvrolixDocument) {
                                // The template fields are copied fresh for each converted item, so
                                // removing the excluded fields does not affect the parent
                                // document.
                                var fields = template.Fields.ToList();
                                fields.RemoveAll(x => x.Key.EqualsToOneOf(excludings));
                                // Records which link each converted document came from.
                                fields.Add(new KeyValuePair<string, List<string>>("_raw.originLink", new List<string> { link.FullAddress }));
                                item.AddIndexerFields(fields.ToArray());
                                addedDocuments.Add(item);
                            }
                        }
                    }
                }
            } catch (AggregateException ex) when (ex.InnerException is ApiException ae) {
                Logger.Error(ex, $"Could not convert/add items in 'links'-attribute for element with Evrolix base-id '{template.Id}' due to errors on Evrolix-side: '{ae.Content}'");
            } catch (Exception ex) {
                Logger.Error(ex, $"Could not convert/add items in 'links'-attribute for element with Evrolix base-id '{template.Id}'");
            }

            return addedDocuments;
        }

        private void CrawlEvrolixDocuments() {
            var query = CreateQuery();
            lock (_sync) {
                // Runs under _sync so that event handling cannot write to the expected map while
                // it is being filled.
                var documents = SearchDocuments(query);
                foreach (var item in documents) {
                    _evrolixDocumentsExpectedToBeSentOnFullFetch[item.Id] = item;
                }
            }

            Logger.Information($"#Documents known to Evrolix: {_evrolixDocumentsExpectedToBeSentOnFullFetch.Count}");
        }

        /// <summary>
        /// Creates the documents from element attributes, for localized items (with &lt;LCID&gt;-suffix)
        /// and combines those documents for indexing requests to service.
        /// </summary>
        /// <param name="element">The element to handle.</param>
        /// <param name="referencedElement">The referenced element; e.g. with children).</param>
        /// <param name="facetName">Name of the facet.</param>
        /// <param name="facetViewName">Name of the facet view.</param>
        private List<MappedEvrolixDocument> CreateDocumentsAndSend(Element element, Element referencedElement, string facetName, string facetViewName) {
            var results = new List<MappedEvrolixDocument>();
            var asChildItemReferencedElement = referencedElement != null;
            foreach (var lcid in ConnectionState.RuntimeTenantInfo.DataCultures) {
                // For a child, the content id and version id come from the parent version and its
                // own element id serves as the version key. This ties the child's documents to the
                // parent container.
                var contentId = (asChildItemReferencedElement ? referencedElement.Id : element.Id).Value;
                var versionId = (asChildItemReferencedElement ? referencedElement.VersionId : element.VersionId).Value;
                var evvitorVersionId = (asChildItemReferencedElement ? element.Id : element.VersionId).Value;
                var doc = new MappedEvrolixDocument(ConnectionState.TenantId, evvitorVersionId, versionId, contentId, lcid);
                doc.Fields.Add("_raw.tenant", new List<string> { _settings.EvrolixTenant });
                doc.Fields.Add("_str.application", new List<string> { "HTML" });
                // The index name and ACL overwrite only the first value when the field already
                // exists, and any further values are left as they are.
                if (doc.Fields.TryGetValue("_str.indexname", out var indexName)) {
                    if (indexName.Count == 0) {
                        indexName.Add(IndexName);
                    } else {
                        indexName[0] = IndexName;
                    }
                } else {
                    doc.Fields.Add("_str.indexname", new List<string> { IndexName });
                }

                if (doc.Fields.TryGetValue("_raw.aclallow", out var aclAllow)) {
                    if (aclAllow.Count == 0) {
                        aclAllow.Add(AclAllowString);
                    } else {
                        aclAllow[0] = AclAllowString;
                    }
                } else {
                    doc.Fields.Add("_raw.aclallow", new List<string> { AclAllowString });
                }

                //note: contentid is derived from sub element and not context element, hence document persistence in evrolix can only be done if both ids are registered/added
                if (asChildItemReferencedElement) {
                    //only for context element
                    doc.Fields.Add("_raw.contentId", new List<string> { element.Id.ToString() });
                }

                var gotoUrl = GetLocalized<string>(element.Attributes, "gotoUrl", lcid);
                // The MIME type is set only when a URL exists for this language or one of its
                // fallbacks.
                if (gotoUrl != null) {
                    doc.Fields.Add("_str.url", new List<string> { gotoUrl ?? "" });
                    doc.Fields.Add("_str.mimetype", new List<string> { "html", "xhtml" });
                }

                string title = null;
                var bodyParts = new List<string>();
                foreach (var item in element.Attributes.Where(x => AttributesToPut.ContainsKey(x.Key))) {
                    var evrolixFieldName = EvrolixApiUtility.GetPrefixedEvrolixFieldName(item.Key);
                    string valueToBeConverted = null;
                    var propertyType = GetPropertyType(item.Key, element, facetName, facetViewName);
                    var dataType = propertyType?.Attribute?.DataType;
                    if (!dataType.HasValue) {
                        Log.Warning($"Unknown property type '{item.Key}' for element '{element.Type}' in facet '{facetName}' and facet-view '{facetViewName}' given.");
                    } else if (dataType.Value == ElementAttribute.AttributeDataType.Html) {
                        var htmlValue = GetLocalized<string>(element.Attributes, item.Key, lcid);
                        // HTML is reduced to plain text for the field but not added to the body.
                        // Only plain-type values go into "_str.body".
                        valueToBeConverted = HtmlNodeExtension.ToPlainText(htmlValue);
                        doc.Fields.Add(evrolixFieldName, new List<string> { valueToBeConverted ?? "" });
                    } else if (dataType.Value == ElementAttribute.AttributeDataType.Link) {
                        var links = GetLocalized<Link[]>(element.Attributes, item.Key, lcid);
                        // Linked files become separate documents that copy the fields of this
                        // document gathered so far. Fields added later in this loop are therefore
                        // missing from them.
                        var linkedDocuments = AddLinkedItemsAsDocuments(links, lcid, doc);
                        results.AddRange(linkedDocuments);
                    } else {
                        valueToBeConverted = GetLocalized<string>(element.Attributes, item.Key, lcid);
                        doc.Fields.Add(evrolixFieldName, new List<string> { valueToBeConverted ?? "" });
                        bodyParts.Add(valueToBeConverted);
                    }

                    // The "name" attribute becomes the title. If it is absent, the element type is
                    // used instead.
                    if ("name".Equals(item.Key) && valueToBeConverted != null) {
                        title = valueToBeConverted;
                    }
                }

                title = title ?? element.Type;
                doc.Fields.Add("_str.title", new List<string> { title ?? "" });
                doc.Fields.Add("_str.body", bodyParts); // overrides automatically naming/concatenation for fields in embedded field '.document'-wrapper
                results.Add(doc);
            }

            return results;
        }

        /// <summary>
        /// Creates the query for gathering all indexed documents.
        /// </summary>
        /// <param name="additionalRawQuery"> An additional, optional raw query. </param>
        private EvrolixSearchQuery CreateQuery(string additionalRawQuery = null) =>
            new EvrolixSearchQuery(ConnectionState.TenantId, EvrolixSearchQueryScopes.None, null, additionalRawQuery) {
                                                                                                                              ResultListSize = _evrolixSearchResultListSize
                                                                                                                          };

        /// <summary>
        /// Determines the attribute types to be indexed with the Evrolix search.
        /// </summary>
        private Dictionary<string, ElementProperty> DetermineAttributeTypesToPut() {
            // Configured attribute names start with no property, so their types are looked up on
            // demand by GetPropertyType. Types from the search facet then add to or overwrite
            // these entries.
            var attributesToPut = new Dictionary<string, ElementProperty>(_settings.FilterAttributeType.Select(type => new KeyValuePair<string, ElementProperty>(type, null)));
            RestCollection<ElementType> elementTypes = null;
            try {
                elementTypes = ConnectionState.SyncRetryPolicy.Execute(() => ConnectionState.EvvitorApi.GetElementTypesAsync(SEARCH_FACET_NAME, SEARCH_FACET_LIST_VIEW_NAME).Result);
            } catch (AggregateException ex) when (ex.InnerException is ApiException ae) {
                Log.Fatal(ex, $"Could not access Evvitor by GetElementTypesAsync-call, HTTP status code '{ae.StatusCode}', message is '{ae.Content}'");
            }

            // If the element types call fails, elementTypes stays null and this loop throws a
            // NullReferenceException from the getter.
            foreach (var item in elementTypes.Values) {
                foreach (var prop in item.Properties) {
                    attributesToPut[prop.Key] = prop;
                }
            }

            return attributesToPut;
        }

        /// <summary>
        /// Gets the typed attribute value for a given language.
        /// </summary>
        /// <typeparam name="T">Type to cover target attribute datatype e.g. int; comparable to out[T] in previous semantic.</typeparam>
        /// <param name="attributes">The flattened dictionary of given attributes with language info per item on of element.</param>
        /// <param name="attributeName">The attribute name.</param>
        /// <param name="lcid">The lcid.</param>
        private T GetLocalized<T>(IDictionary<string, Dictionary<int, object>> attributes, string attributeName, int lcid) {
            try {
                var defaultLcid = ConnectionState.RuntimeTenantInfo.DefaultDataCulture;
                var defaultFallBackLcid = CultureInfo.InvariantCulture.LCID;
                if (!attributes.TryGetValue(attributeName, out var attributeValues)) {
                    return default;
                }

                // The lookup tries the requested LCID first, then the tenant's default data
                // culture, then the invariant culture. A value of the wrong type is caught and
                // gives the default.
                if (!attributeValues.TryGetValue(lcid, out var value) && !attributeValues.TryGetValue(defaultLcid, out value) && !attributeValues.TryGetValue(defaultFallBackLcid, out value)) {
                    value = null;
                }

                return (T)value;
            } catch (Exception ex) {
                Logger.Verbose(ex, $"Conversion failure for attribute '{attributeName}' & lcid {lcid} for type '{typeof(T)}'");
                return default;
            }
        }

        /// <summary>
        /// Gets the element property containing info about data type / kind (html/textual) including some rendering instructions evaluating raw element attributes
        /// (functionally it does query as much metadata as necessary).
        /// </summary>
        /// <param name="key">The key/attribute name.</param>
        /// <param name="element">The element in question.</param>
        /// <param name="facetName">Name of the facet.</param>
        /// <param name="facetViewName">Name of the facet view.</param>
        private ElementProperty GetPropertyType(string key, Element element, string facetName, string facetViewName) {
            // Properties found earlier are reused. A lookup on the remote type is made only when
            // the entry is missing or null.
            if (AttributesToPut.TryGetValue(key, out var property) && property != null) {
                return property;
            }

            RestCollection<ElementType> types = null;
            try {
                var facet = element.FacetName ?? facetName;
                var facetView = facetViewName ?? DEFAULTVIEW;
                try {
                    types = ConnectionState.SyncRetryPolicy.Execute(() => ConnectionState.EvvitorApi.GetElementTypeAsync(facet, facetView, element.Type).Result);
                } catch (AggregateException ex) when (ex.InnerException is ApiException ae) {
                    Log.Fatal(ex, $"Could not access Evvitor by GetElementAsync-call, HTTP status code '{ae.StatusCode}', message is '{ae.Content}'");
                }

                // If the type call failed, types is null. The resulting exception is caught below
                // and the method returns null.
                property = types.Values.SelectMany(v => v.Properties).FirstOrDefault(p => p.Key == key);
            } catch (Exception ex) {
                Log.Warning(ex, $"Cannot find property type '{key}' for '{element.Type}'");
            }

            if (property != null) {
                // The cached dictionary is replaced by a copy holding the key found on demand, so it
                // is included in later filtering while other threads still read the old one.
                lock (_sync) {
                    _attributesToPut = new Dictionary<string, ElementProperty>(_attributesToPut) { [key] = property };
                }
            }

            return property;
        }

        private List<EvrolixDocument> SearchDocuments(EvrolixSearchQuery query) {
            var docs = new List<EvrolixDocument>();
            EvrolixSearchResult searchResult;
            try {
                searchResult = ConnectionState.SyncRetryPolicy.Execute(() => _evrolixSearchApi.SearchDocumentAsync(new Search(query)).Result);
                // Paging stops at the first empty page. Each page moves the offset on by the
                // number of documents returned, for example 0, 25, 50 with a page size of 25.
                while (searchResult.Documents.Count > 0) {
                    docs.AddRange(searchResult.Documents);
                    query.ResultListOffset += searchResult.Documents.Count;
                    searchResult = ConnectionState.SyncRetryPolicy.Execute(() => _evrolixSearchApi.SearchDocumentAsync(new Search(query)).Result);
                }
            } catch (AggregateException ex) when (ex.InnerException is ApiException ae) {
                Log.Fatal(ex, $"Could not access Evvitor by GetElementAsync-call, HTTP status code '{ae.StatusCode}', message is '{ae.Content}'");
            }

            return docs;
        }

        #endregion
    }
}
