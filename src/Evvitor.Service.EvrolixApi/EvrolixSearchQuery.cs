/*
 * Builds the query string and the flat key-value parameter list for an Evrolix search within one
 * tenant and scope. The constructor reads paging and return-field settings from the optional
 * key-value pairs. Setting FilterAttributes, LcidCultures or SearchTerms rebuilds the cached
 * SearchQuery under the _sync lock, while the result list properties are only stored.
 * GetKeyValueParameters later writes those stored values back into the pairs, along with the
 * tenant, scope and culture filter query and the sort, and flattens them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Evvitor.Service.EvrolixApi
{
    /// <summary>
    /// The helper class for building the complex <c>EvrolixSearchService</c> query.
    /// </summary>
    public class EvrolixSearchQuery
    {
        private readonly string _additionalRawQuery;

        private readonly Dictionary<string, string> _keyValuePairs;

        private readonly EvrolixSearchQueryScopes _scope;

        private readonly object _sync;

        private readonly Guid _tenantId;

        private string[] _filterAttributes;

        private int[] _lcidCultures;

        private string[] _resultListFields;

        private int _resultListOffset;

        private int _resultListSize;

        private string _resultListSort;

        private string[] _resultListTeaserFields;

        private string _searchQuery;

        private string[] _searchTerms;

        public EvrolixSearchQuery(
            Guid tenantId,
            EvrolixSearchQueryScopes scope = EvrolixSearchQueryScopes.Viewer,
            IDictionary<string, string> keyValuePairs = null,
            string additionalRawQuery = null,
            string resultListSort = "_score")
        {
            _sync = new object();
            _tenantId = tenantId;
            _scope = scope;

            _filterAttributes = new string[] { };
            _searchTerms = null;
            _additionalRawQuery = additionalRawQuery;
            // Copied so that GetKeyValueParameters, which writes into this dictionary, never
            // changes the caller's dictionary.
            _keyValuePairs = keyValuePairs != null
                ? new Dictionary<string, string>(keyValuePairs)
                : new Dictionary<string, string>();

            // "a, b,,c" becomes ["a", "b", "c"]. A missing key or a null value leaves the field
            // list null.
            _resultListFields = _keyValuePairs.TryGetValue("return.fields", out var keyValuePair)
                ? keyValuePair?.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray()
                : null;
            _resultListTeaserFields = _keyValuePairs.TryGetValue("return.teaser.fields", out keyValuePair)
                ? keyValuePair?.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray()
                : null;
            // NumberStyles.None accepts plain digits only, so "20" gives 20, while "-5", " 20" or
            // "+3" fall back to 0.
            _resultListOffset = _keyValuePairs.TryGetValue("hits.list.offset", out keyValuePair) && int.TryParse(keyValuePair, NumberStyles.None, CultureInfo.InvariantCulture, out var offset)
                ? offset
                : 0;
            // Same parsing as the offset; anything unparsable gives
            // SearchFieldNames.DEFAULT_HIT_LIST_SIZE.
            _resultListSize = _keyValuePairs.TryGetValue("hits.list.size", out keyValuePair) && int.TryParse(keyValuePair, NumberStyles.None, CultureInfo.InvariantCulture, out var size)
                ? size
                : SearchFieldNames.DEFAULT_HIT_LIST_SIZE;
            _resultListSort = resultListSort;

            // With no raw query and no terms yet, the query starts as "*".
            _searchQuery = BuildSearchQuery();
        }

        public string[] FilterAttributes
        {
            get { return _filterAttributes; }
            set
            {
                lock (_sync)
                {
                    // Compared by reference, so assigning the same array instance after editing
                    // its elements does not rebuild the query.
                    if (_filterAttributes == value)
                    {
                        return;
                    }

                    // Null becomes an empty array so the query builder can enumerate it; only the
                    // body clause is then searched.
                    _filterAttributes = value ?? new string[] { };
                    _searchQuery = BuildSearchQuery();
                }
            }
        }

        public string KeyValueParameters
        {
            get
            {
                lock (_sync)
                {
                    var rawQueryParameters = GetKeyValueParameters();

                    // Gives text like ['hits.list.offset', '0', 'hits.sort', '_score'], with keys
                    // and values alternating.
                    return "['" + string.Join("', '", rawQueryParameters) + "']";
                }
            }
        }

        public int[] LcidCultures
        {
            get { return _lcidCultures; }
            set
            {
                lock (_sync)
                {
                    if (_lcidCultures == value)
                    {
                        return;
                    }

                    // Non-positive LCIDs are dropped and duplicates removed, so [1033, 0, 1033,
                    // -1] becomes [1033]. Assigning null while a list is set throws from Where.
                    // Assigning null while the list is still unset returns at the reference check.
                    _lcidCultures = value.Where(x => x > 0).ToHashSet().ToArray();
                    _searchQuery = BuildSearchQuery();
                }
            }
        }

        /// <summary>
        /// The result list setters only store the value. They do not rebuild SearchQuery and take
        /// effect at the next GetKeyValueParameters call.
        /// </summary>
        [JsonIgnore]
        public string[] ResultListTeaserFields
        {
            get { return _resultListTeaserFields; }
            set
            {
                lock (_sync)
                {
                    _resultListTeaserFields = value;
                }
            }
        }

        [JsonIgnore]
        public string[] ResultListFields
        {
            get { return _resultListFields; }
            set
            {
                lock (_sync)
                {
                    _resultListFields = value;
                }
            }
        }

        [JsonIgnore]
        public int ResultListOffset
        {
            get { return _resultListOffset; }
            set
            {
                lock (_sync)
                {
                    _resultListOffset = value;
                }
            }
        }

        [JsonIgnore]
        public int ResultListSize
        {
            get { return _resultListSize; }
            set
            {
                lock (_sync)
                {
                    _resultListSize = value;
                }
            }
        }

        [JsonIgnore]
        public string ResultListSort
        {
            get { return _resultListSort; }
            set
            {
                lock (_sync)
                {
                    _resultListSort = value;
                }
            }
        }

        public string SearchQuery
        {
            get
            {
                lock (_sync)
                {
                    // Read under the lock so a caller never sees the cache between a setter's
                    // field update and its rebuild.
                    return _searchQuery;
                }
            }
        }

        [JsonIgnore]
        public string[] SearchTerms
        {
            get { return _searchTerms; }
            set
            {
                lock (_sync)
                {
                    if (_searchTerms == value)
                    {
                        return;
                    }

                    // Null or empty terms make BuildSearchQuery skip the term group.
                    _searchTerms = value;
                    _searchQuery = BuildSearchQuery();
                }
            }
        }

        private static string RemoveStrBody(string term)
        {
            const string needle = "_str.body:";

            // "_str.body:foo" becomes "foo", so the body clause holds bare terms while attribute
            // clauses keep their prefix.
            return term.StartsWith(needle)
                ? term[needle.Length..]
                : term;
        }

        public string[] GetKeyValueParameters()
        {
            // These keys are overwritten on every call, so values given to the constructor for
            // them are replaced by the current property values. A key set to null here is dropped
            // below.
            _keyValuePairs["hits.list.offset"] = _resultListOffset.ToString();
            _keyValuePairs["hits.list.size"] = _resultListSize.ToString();
            _keyValuePairs["return.fields"] = (_resultListFields != null)
                ? string.Join(",", _resultListFields)
                : null;
            _keyValuePairs["return.teaser.fields"] = (_resultListTeaserFields != null)
                 ? string.Join(",", _resultListTeaserFields)
                 : null;
            _keyValuePairs["filter.query"] = BuildFilterQueryFromMetaData(out string[] filterQueries);
            _keyValuePairs["hits.sort"] = _resultListSort;

            // Keys with null values are skipped, including pairs passed to the constructor with
            // null values. The rest flatten into key, value, key, value.
            return _keyValuePairs.Where(kvp => kvp.Value != null).SelectMany(kvp => new string[] { kvp.Key, kvp.Value }).ToArray();
        }

        [SuppressMessage("Design", "MA0051:Method is too long")]
        private string BuildAttributesAndAttachedDocumentBodyQuery()
        {
            // A term wrapped in double quotes with asterisks inside, such as "*foo*", loses the
            // outer quotes and becomes *foo*. Every other term is kept as written.
            List<Token> tokens = _searchTerms.Select(term => new Token((term.StartsWith("\"*", StringComparison.Ordinal) && term.EndsWith("*\"", StringComparison.Ordinal))
                ? term.Substring(1, term.Length - 2)
                : term)).ToList();

            // Puts terms on even positions and operators on odd ones. An operator on an even
            // position is removed and a missing operator gets OR inserted, so [a, b, AND, AND, c]
            // becomes [a, OR, b, AND, c].
            for (int i = 0; i < tokens.Count; i++)
            {
                var token = tokens[i];
                if ((i % 2).Equals(0))
                {
                    if (token.IsAnd || token.IsOr)
                    {
                        tokens.RemoveAt(i);
                        // Steps back so the token that shifted into this position is checked too.
                        i--;
                    }
                }
                else
                {
                    if (!(token.IsAnd || token.IsOr))
                    {
                        // The displaced term moves to i + 1, an even position, where the next pass
                        // checks it.
                        tokens.Insert(i, new Token("OR"));
                    }
                }
            }

            // A trailing operator has no term to join, so [a, OR] becomes [a].
            if (tokens.Count % 2 == 0 && tokens.Count > 0)
            {
                tokens.RemoveAt(tokens.Count - 1);
            }

            // Every filter attribute plus the body is searched; [a, OR, b] with attribute "x"
            // gives "(_str.evvitor.x:a OR _str.evvitor.x:b) OR (a OR b)".
            var parts = _filterAttributes.Select(EvrolixApiUtility.GetPrefixedEvrolixFieldName).Append("_str.body")
                .Select(attribute => "("
                + string.Join(" ", tokens.Select(token => token.IsAnd || token.IsOr ? token.Term : RemoveStrBody($"{attribute}:{token.Term}")))
                + ")");

            // Each attribute group is joined with OR, so a match in any attribute or in the body
            // satisfies the query.
            return string.Join(" OR ", parts);
        }

        private string BuildFilterQueryFromMetaData(out string[] filterQueries)
        {
            var builder = new StringBuilder();

            // The tenant is always required, so results never cross tenants. The scope is
            // required too, except for None, which matches documents of every scope.
            if (_scope != EvrolixSearchQueryScopes.None)
            {
                // For scope Viewer, tenant T and LCIDs [1033, 1031], the whole string becomes
                // _str.scope:Viewer AND _raw.tenantId:T AND (_int.lcid:1033 OR _int.lcid:1031).
                _ = builder.Append("_str.scope").Append(":").Append(_scope)
                    .Append(" AND ");
            }

            _ = builder.Append("_raw.tenantId").Append(":").Append(_tenantId);

            // This list names the scope pair even for None, unlike the combined string.
            filterQueries = new string[] {
                "filter.query.scope", $"_str.scope:{_scope}",
                "filter.query.tenant", $"_raw.tenantId:{_tenantId}" };

            if (_lcidCultures?.Length > 0)
            {
                _ = builder.Append(" AND (");

                foreach (var lcid in _lcidCultures)
                {
                    _ = builder.Append("_int.lcid");
                    _ = builder.Append(':');
                    _ = builder.Append(lcid);
                    _ = builder.Append(" OR ");
                }

                // Drops the trailing " OR " left by the loop and closes the group.
                _ = builder.Remove(builder.Length - " OR ".Length, " OR ".Length).Append(')');

                // Each LCID adds a pair such as filter.query.1033 and _int.lcid:1033; Union also
                // drops repeated strings.
                filterQueries = filterQueries.Union(
                        _lcidCultures.SelectMany<int, string>(lcid =>
                            new string[] { $"filter.query.{lcid}", $"_int.lcid:{lcid}" })).ToArray();
            }

            return builder.ToString();
        }

        [SuppressMessage("Design", "MA0051:Method is too long")]
        private string BuildSearchQuery()
        {
            var builder = new StringBuilder();

            // A non-blank raw query is added first, in its own parentheses.
            if (!string.IsNullOrWhiteSpace(_additionalRawQuery))
            {
                _ = builder.Append('(');
                _ = builder.Append(_additionalRawQuery);
                _ = builder.Append(')');
            }

            if (_searchTerms?.Length > 0)
            {
                _ = builder.Append('(');
                _ = builder.Append(BuildAttributesAndAttachedDocumentBodyQuery());
                _ = builder.Append(')');
            }

            // With neither a raw query nor terms, the query falls back to the wildcard *.
            if (builder.Length.Equals(0))
            {
                _ = builder.Append('*');
            }

            return builder.ToString();
        }

        private class Token
        {
            public Token(string term)
            {
                Term = term;
            }

            /// <summary>
            /// Exact, case-sensitive match, so "and" or "or" count as search terms, not operators.
            /// </summary>
            public bool IsAnd => Term == "AND";

            public bool IsOr => Term == "OR";

            public string Term { get; }
        }
    }
}
