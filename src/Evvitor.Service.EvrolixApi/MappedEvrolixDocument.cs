using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Evvitor.Service.EvrolixApi
{
    /// <summary>
    /// This class is used to hold mapped values for converted or indexed Evvitor documents.
    ///
    /// During conversion the fields are enriched with Evvitor data.
    /// The bodies are dropped or replaced with already extracted document contents.
    /// During deletion, both parts are dismissed but the field values are used to
    /// compute the final ID.
    /// </summary>
    public class MappedEvrolixDocument : EvrolixDocument
    {
        /// <summary>
        /// Sets the base id from the tenant, item and lcid; the version and container go only into
        /// Fields.
        /// </summary>
        public MappedEvrolixDocument(
            Guid evvitorTenantId,
            Guid evvitorId,
            Guid evvitorVersionId,
            Guid evvitorContainerId,
            int lcid,
            EvrolixSearchQueryScopes evrolixScope = EvrolixSearchQueryScopes.Viewer)
            : base(evvitorTenantId, evvitorId, lcid)
        {
            // These fields carry the scope, tenant and lcid that search filters match on, so their
            // names must match EvrolixSearchQuery.
            Fields = new Dictionary<string, List<string>>
            {
                { "_raw.containerId", new List<string> { $"{evvitorContainerId}" } },
                { "_raw.versionId", new List<string> { $"{evvitorVersionId}" } },
                { "_str.scope", new List<string> { $"{evrolixScope}" } },
                { "_raw.tenantId", new List<string> { $"{evvitorTenantId}" } },
                { "_int.lcid", new List<string> { $"{lcid}" } },
                { "_str.indexname", new List<string> { EvrolixApiUtility.EVROLIX_INDEXNAME_DEFAULT } },
                { "_str.connector", new List<string> { EvrolixApiUtility.EVVITOR_CONNECTOR_IDENTIFIER } },
            };
        }

        protected MappedEvrolixDocument(string id, Dictionary<string, List<string>> fields)
            : base(id, fields)
        {
            /*nop */
        }

        /// <summary>
        /// Static ID generator for converting node access.
        /// </summary>
        /// <param name="evvitorTenantId"></param>
        /// <param name="evvitorVersionId"></param>
        /// <param name="lcid"></param>
        public static DocumentId GenerateDocumentIdForConverterAccess(Guid evvitorTenantId, Guid evvitorVersionId, int lcid)
        {
            // A random GUID is added after the locale, so each call gives a unique id; parsing
            // keeps the "lcid.guid" tail in the locale part, so the result is never a valid
            // Evvitor id.
            return new DocumentId(string.Format("{0}.{1}", new DocumentId(evvitorTenantId, evvitorVersionId, lcid).Id, Guid.NewGuid()));
        }
    }
}
