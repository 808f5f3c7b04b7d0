/*
 * Checks how EvrolixSearchQuery turns terms, filter attributes, scope, cultures and result fields
 * into its query string and its key-value parameter list.
 */
using System;
using Evvitor.Service.EvrolixApi;
using Xunit;

namespace Evvitor.Service.Tests
{
    public class EvrolixSearchQueryTests
    {
        private static readonly Guid Tenant = Guid.Parse("11111111-2222-3333-4444-555555555555");

        [Fact]
        public void TermsSearchEveryFilterAttributeAndTheBodyWithOrBetweenAdjacentTerms()
        {
            // Traced in the expected value below: the leading OR is dropped, the explicit AND
            // stays, and an OR is inserted between the adjacent valve and seal. The field Name
            // becomes _str.evvitor.name, and LCIDs 1033, 0, 1033 collapse to a single
            // _int.lcid:1033.
            var query = new EvrolixSearchQuery(Tenant)
            {
                FilterAttributes = new[] { "Name" },
                SearchTerms = new[] { "OR", "pump", "AND", "valve", "seal" },
                LcidCultures = new[] { 1033, 0, 1033 },
                ResultListFields = new[] { "_raw.versionId", "_str.url" },
            };

            Assert.Equal("((_str.evvitor.name:pump AND _str.evvitor.name:valve OR _str.evvitor.name:seal) OR (pump AND valve OR seal))", query.SearchQuery);
            // The defaults show here: offset 0, page size 10, Viewer scope and sorting by _score.
            Assert.Equal("['hits.list.offset', '0', 'hits.list.size', '10', 'return.fields', '_raw.versionId,_str.url', "
                + "'filter.query', '_str.scope:Viewer AND _raw.tenantId:11111111-2222-3333-4444-555555555555 AND (_int.lcid:1033)', 'hits.sort', '_score']",
                query.KeyValueParameters);
        }

        [Fact]
        public void WithoutTermsEverythingMatchesAndScopeNoneFiltersByTenantOnly()
        {
            Assert.Equal("*", new EvrolixSearchQuery(Tenant).SearchQuery);
            // With scope None the scope clause disappears from the filter, and the raw query, in
            // parentheses, replaces the match-all *.
            var query = new EvrolixSearchQuery(Tenant, EvrolixSearchQueryScopes.None, additionalRawQuery: "_raw.containerId:x");
            Assert.Equal("(_raw.containerId:x)", query.SearchQuery);
            Assert.Contains("'filter.query', '_raw.tenantId:11111111-2222-3333-4444-555555555555',", query.KeyValueParameters);
        }
    }
}
