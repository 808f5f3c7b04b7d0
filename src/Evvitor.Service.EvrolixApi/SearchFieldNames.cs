namespace Evvitor.Service.EvrolixApi
{
    /// <summary>
    /// Parameter keys and defaults for search requests, sent inside the key-value parameter string
    /// of a search. The keys are matched by the engine literally.
    /// </summary>
    public static class SearchFieldNames
    {
        /// <summary>
        /// The default facet count.
        /// </summary>
        public const int DEFAULT_FACET_COUNT = 10;

        /// <summary>
        /// The default hit list size.
        /// </summary>
        public const int DEFAULT_HIT_LIST_SIZE = 10;

        /// <summary>
        /// The default return teaser count.
        /// </summary>
        public const int DEFAULT_RETURN_TEASER_COUNT = 3;

        /// <summary>
        /// The default return teaser size.
        /// </summary>
        public const int DEFAULT_RETURN_TEASER_SIZE = 100;

        /// <summary>
        /// The additional filter parameter.
        /// </summary>
        public const string FILTER_QUERY = "filter.query";

        /// <summary>
        /// The additional boost parameter.
        /// </summary>
        public const string BOOST_QUERY = "boost.query";

        /// <summary>
        /// The hits list starting offset.
        /// </summary>
        public const string HITS_LIST_OFFSET = "hits.list.offset";

        /// <summary>
        /// The hits list size.
        /// </summary>
        public const string HITS_LIST_SIZE = "hits.list.size";

        /// <summary>
        /// The sorting mode for the hit list.
        /// </summary>
        public const string HITS_SORT = "hits.sort";

        /// <summary>
        /// The index categories.
        /// </summary>
        public const string INDEXES = "indexes";

        /// <summary>
        /// The return field for native highlighting with JSON answer. (nearly the same functionality as the existing
        /// return.teaser.*) Only teaser Highlighting is supported at the moment!
        /// </summary>
        public const string RETURN_FIELDS = "return.fields";

        /// <summary>
        /// Sort score.
        /// </summary>
        public const string SORT_SCORE = "_score";

        /// <summary>
        /// The comma separator.
        /// </summary>
        public const string SEPARATOR = ",";

        /// <summary>
        /// The teaser fields.
        /// </summary>
        public const string RETURN_TEASER_FIELDS = "return.teaser.fields";

        /// <summary>
        /// The teaser pre tag.
        /// </summary>
        public const string RETURN_TEASER_TAG_PRE = "return.teaser.tag.pre";

        /// <summary>
        /// The teaser post tag.
        /// </summary>
        public const string RETURN_TEASER_TAG_POST = "return.teaser.tag.post";

        /// <summary>
        /// The size of the teaser to return.
        /// </summary>
        public const string RETURN_TEASER_SIZE = "return.teaser.size";

        /// <summary>
        /// The count of the teaser to return.
        /// </summary>
        public const string RETURN_TEASER_COUNT = "return.teaser.count";

        /// <summary>
        /// The teaser query to use.
        /// </summary>
        public const string RETURN_TEASER_QUERY = "return.teaser.query";

        /// <summary>
        /// The date range fields.
        /// </summary>
        public const string RETURN_DATE_RANGE_FIELDS = "return.date-range.fields";

        /// <summary>
        /// The date histogram fields.
        /// </summary>
        public const string RETURN_DATE_HISTOGRAM_FIELDS = "return.date-histogram.fields";

        /// <summary>
        /// The date histogram granularity.
        /// </summary>
        public const string RETURN_DATE_HISTOGRAM_GRANULARITY = "return.date-histogram.granularity";

        /// <summary>
        /// The date histogram zone.
        /// </summary>
        public const string RETURN_DATE_HISTOGRAM_ZONE = "return.date-histogram.zone";

        /// <summary>
        /// The geo distance fields.
        /// </summary>
        public const string RETURN_GEO_DISTANCE_FIELDS = "return.geo-distance.fields";

        /// <summary>
        /// The number of buckets to get info about for significant term search.
        /// </summary>
        public const string RETURN_SIGNIFICANT_TERMS_COUNT = "return.significant-terms.count";

        /// <summary>
        /// The significant term fields.
        /// </summary>
        public const string RETURN_SIGNIFICANT_TERMS_FIELDS = "return.significant-terms.fields";

        /// <summary>
        /// The term facet fields.
        /// </summary>
        public const string RETURN_TERM_FACETS_FIELDS = "return.term-facets.fields";

        /// <summary>
        /// The term facet count.
        /// </summary>
        public const string RETURN_TERM_FACETS_COUNT = "return.term-facets.count";

        /// <summary>
        /// The term facet order.
        /// </summary>
        public const string RETURN_TERM_FACETS_ORDER = "return.term-facets.order";

        /// <summary>
        /// Term Facet order by term
        /// </summary>
        public const string TERM_FACET_ORDER_TERM = "term";

        /// <summary>
        /// Term Facet order by count
        /// </summary>
        public const string TERM_FACET_ORDER_COUNT = "count";

        /// <summary>
        /// The content decoy base parameter.
        /// </summary>
        public const string DECAY_BASE = "decay.base";

        /// <summary>
        /// The decay field.
        /// </summary>
        public const string DECAY_FIELD = "decay.field";

        /// <summary>
        /// The decay scale.
        /// </summary>
        public const string DECAY_SCALE = "decay.scale";

        /// <summary>
        /// The decay weight.
        /// </summary>
        public const string DECAY_WEIGHT = "decay.weight";

        /// <summary>
        /// Return indexes field name.
        /// </summary>
        public const string SEARCH_MODE = "search.mode";

        /// <summary>
        /// Field to activate/deactivate the access rights check during search.
        /// </summary>
        public const string SEARCH_ACTIVATE_SECURITY = "permissions.activate-security";

        /// <summary>
        /// Client-IP header for requests proxied by a reverse proxy.
        /// </summary>
        public const string SEARCH_CLIENT_IP = "permissions.client-ip";

        /// <summary>
        /// The user ID for identity based authentication.
        /// </summary>
        public const string SEARCH_USER_ID = "permissions.user-id";

        /// <summary>
        /// The sloppy score parameter.
        /// </summary>
        public const string SEARCH_SLOPPY_SCORE = "search.sloppy.score";

        /// <summary>
        /// Safe mode parameter.
        /// </summary>
        public const string SEARCH_SAFEMODE_ACTIVATED = "search.safemode-activated";

        /// <summary>
        /// The search profile id.
        /// </summary>
        public const string SEARCH_PROFILE_ID = "search.profile-id";

        /// <summary>
        /// The search response language id.
        /// </summary>
        public const string SEARCH_PROFILE_LANG = "search.profile-lang";

        /// <summary>
        /// Return indexes field name.
        /// </summary>
        public const string SEARCH_PREFERENCE = "search.preference";
    }
}
