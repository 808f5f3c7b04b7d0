namespace Evvitor.Service.EvrolixApi
{
    /// <summary>
    /// Keys and affixes of fields in a search result. Facet keys combine a prefix, a field name and
    /// a suffix, for example "term-facet." + field + ".counts".
    /// </summary>
    public static class HitsFieldNames
    {
        /// <summary>
        /// Kept for parity with the engine's Java constants. It is unused in this code.
        /// </summary>
        public const long serialVersionUID = 1L;

        /// <summary>
        /// Prefix for date histogram hits field.
        /// </summary>
        public const string PREFIX_DATE_HISTOGRAM = "date-histogram.";

        /// <summary>
        /// Prefix for date range hits field.
        /// </summary>
        public const string PREFIX_DATE_RANGE = "date-range.";

        /// <summary>
        /// Prefix for geo distance hits field.
        /// </summary>
        public const string PREFIX_GEO_DISTANCE = "geo-distance.";

        /// <summary>
        /// Prefix for significant terms hits field.
        /// </summary>
        public const string PREFIX_SIGNIFICANT_TERMS = "significant-terms.";

        /// <summary>
        /// Prefix for teaser hits field.
        /// </summary>
        public const string PREFIX_TEASER = "hit.teaser.";

        /// <summary>
        /// Prefix for term facet hits field.
        /// </summary>
        public const string PREFIX_TERM_FACET = "term-facet.";

        /// <summary>
        /// Suffix for facet counts.
        /// </summary>
        public const string SUFFIX_FACET_COUNTS = ".counts";

        /// <summary>
        /// Suffix for facet explanations.
        /// </summary>
        public const string SUFFIX_FACET_EXPLAIN = ".explain";

        /// <summary>
        /// Suffix for facet scores.
        /// </summary>
        public const string SUFFIX_FACET_SCORE = ".score";

        /// <summary>
        /// Suffix for facet terms.
        /// </summary>
        public const string SUFFIX_FACET_TERMS = ".terms";

        /// <summary>
        /// The score of a hit.
        /// </summary>
        public const string KEY_HIT_SCORE = "hit.score";

        /// <summary>
        /// Total hits.
        /// </summary>
        public const string KEY_TOTAL_HITS = "totalHits";
    }
}
