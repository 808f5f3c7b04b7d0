/*
 * Builds the query-string arguments for an elements request through a fluent chain that starts at
 * Create. Each call sets one property or adds to a set, then returns the same instance. Refit
 * reads the AliasAs names as the query keys. The three set-backed properties join their entries
 * with commas and return null when empty, and unset scalars also stay null, so only the values
 * asked for are sent.
 */
using Refit;
using System.Collections.Generic;

namespace Evvitor.Service.Core.EvvitorApi
{
    public class ElementsQueryArgs
    {
        /// <summary>
        /// Sets drop duplicates, so calling IncludeChildren twice or ExpandRelations("a", "a")
        /// still yields a single "children" or "a" in the joined value.
        /// </summary>
        private readonly HashSet<string> _relations = new HashSet<string>();
        private readonly HashSet<string> _resources = new HashSet<string>();
        private readonly HashSet<string> _select = new HashSet<string>();

        /// <summary>
        /// Private, so instances come only from Create, which starts with every value unset.
        /// </summary>
        private ElementsQueryArgs()
        {
        }

        [AliasAs("$filter")]
        public string Filter { get; private set; }

        [AliasAs("ignorewarnings")]
        public bool? IgnoreWarnings { get; private set; }

        [AliasAs("$page")]
        public int? PageIndex { get; private set; }

        [AliasAs("$pageSelectionKey")]
        public string PageSelectedId { get; private set; }

        [AliasAs("$pageSize")]
        public int? PageSize { get; private set; }

        [AliasAs("preferredFacetViewKey")]
        public string PreferredFacetViewKey { get; private set; }

        [AliasAs("$expandRelated")]
        public string Relations => _relations.Count == 0 ? null : string.Join(",", _relations);

        [AliasAs("$resources")]
        public string Resources => _resources.Count == 0 ? null : string.Join(",", _resources);

        [AliasAs("$select")]
        public string SelectedProperties => _select.Count == 0 ? null : string.Join(",", _select);

        public static ElementsQueryArgs Create()
        {
            return new ElementsQueryArgs();
        }

        public ElementsQueryArgs ExpandRelations(params string[] relations)
        {
            foreach (var r in relations) _relations.Add(r);
            return this;
        }

        public ElementsQueryArgs IncludeAttributes()
        {
            _resources.Add("attributes");
            return this;
        }

        public ElementsQueryArgs IncludeChildren()
        {
            _resources.Add("children");
            return this;
        }

        public ElementsQueryArgs IncludeContent()
        {
            _resources.Add("content");
            return this;
        }

        public ElementsQueryArgs IncludeDisplayNames()
        {
            _resources.Add("displayNames");
            return this;
        }

        public ElementsQueryArgs IncludeOnlyLastVersions()
        {
            _resources.Add("lastVersions");
            return this;
        }

        public ElementsQueryArgs IncludeRelations()
        {
            _resources.Add("related");
            return this;
        }

        public ElementsQueryArgs IncludeRootPath()
        {
            _resources.Add("rootPath");
            return this;
        }

        /// <summary>
        /// Page and PageBySelection exclude each other because each clears the other's key. Page(2,
        /// 50) sends $page=2 and $pageSize=50 with no $pageSelectionKey, and whichever is called
        /// last wins.
        /// </summary>
        public ElementsQueryArgs Page(int page, int? pageSize)
        {
            PageIndex = page;
            PageSize = pageSize;
            PageSelectedId = null;
            return this;
        }

        /// <summary>
        /// Pages by a selected element id instead of an index. A null pageSize leaves $pageSize
        /// unset.
        /// </summary>
        public ElementsQueryArgs PageBySelection(string selectedId, int? pageSize)
        {
            PageIndex = null;
            PageSize = pageSize;
            PageSelectedId = selectedId;
            return this;
        }

        public ElementsQueryArgs Select(params string[] properties)
        {
            foreach (var r in properties) _select.Add(r);
            return this;
        }

        public ElementsQueryArgs SetFilter(string filter)
        {
            Filter = filter;
            return this;
        }

        public ElementsQueryArgs SetIgnoreWarnings()
        {
            IgnoreWarnings = true;
            return this;
        }

        public ElementsQueryArgs SetPreferredFacetViewKey(string preferredFacetViewKey)
        {
            PreferredFacetViewKey = preferredFacetViewKey;
            return this;
        }
    }
}
