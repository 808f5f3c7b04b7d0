using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Newtonsoft.Json;

namespace Evvitor.Service.EvrolixApi
{
    /// <summary>
    /// This class is used to assign an ID to a converted or indexed Evvitor item. Examples:
    /// - https://evrolix.github.io/doc/#/data-converter
    /// - https://evrolix.github.io/doc/#/document-indexer
    /// </summary>
    public class DocumentId
    {
        /// <summary>
        /// Shared across all instances and threads; an LCID is added once lookup
        /// fails and is never retried until ResetFailingCultures.
        /// </summary>
        private static readonly ConcurrentDictionary<int, bool> _failingCultures
            = new ConcurrentDictionary<int, bool>();

        private string _rawIdField;

        /// <summary>
        /// Create an ID for indexing or converting a Evvitor item.
        /// </summary>
        /// <param name="evvitorTenantId"></param>
        /// <param name="evvitorId"></param>
        /// <param name="lcid"></param>
        public DocumentId(Guid evvitorTenantId, Guid evvitorId, int lcid)
        {
            IsValidEvvitorId = false;

            EvvitorTenantId = evvitorTenantId;
            EvvitorVersionId = evvitorId;
            LocaleId = lcid;

            // Kept even when the id is invalid, so Id still returns "tenant.item.lcid" text for
            // unknown cultures or empty GUIDs.
            _rawIdField = string.Format("{0}.{1}.{2}", EvvitorTenantId, evvitorId, LocaleId);
            // A culture that already failed skips the lookup and leaves IsValidEvvitorId false.
            if (_failingCultures.ContainsKey(LocaleId))
            {
                return;
            }

            try
            {
                // Only the throw matters; the returned culture is discarded.
                _ = CultureInfo.GetCultureInfo(LocaleId);
            }
            catch (Exception)
            {
                _failingCultures.TryAdd(LocaleId, true);
                return;
            }

            // An all-zero GUID in either position makes the id invalid even with a known culture.
            IsValidEvvitorId = !EvvitorTenantId.Equals(Guid.Empty) && !EvvitorVersionId.Equals(Guid.Empty);
        }

        /// <summary>
        /// Rips a valid Evvitor document ID into individual IDs. Examples:
        /// - https://evrolix.github.io/doc/#/data-converter
        /// - https://evrolix.github.io/doc/#/document-indexer
        /// </summary>
        /// <param name="id"></param>
        /// <exception cref="ArgumentNullException"></exception>
        [JsonConstructor]
        public DocumentId(string id)
        {
            _rawIdField = id ?? throw new ArgumentNullException(nameof(id));
            EvvitorTenantId = default;
            EvvitorVersionId = default;
            LocaleId = 0;
            IsValidEvvitorId = false;

            // At most three parts, so anything after the second dot stays in the locale part;
            // "t.v.1033.x" fails the integer parse there and stays invalid.
            var parts = id.Split('.', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length.Equals(0) || !Guid.TryParseExact(parts[0], "D", out Guid tenantId))
            {
                return;
            }

            EvvitorTenantId = tenantId;
            if (parts.Length <= 1 || !Guid.TryParseExact(parts[1], "D", out Guid versionId))
            {
                return;
            }

            EvvitorVersionId = versionId;

            // NumberStyles.None rejects signs and spaces; a missing locale part leaves LocaleId 0
            // and the id invalid.
            if (parts.Length > 2 && int.TryParse(parts[2], NumberStyles.None, CultureInfo.InvariantCulture, out var lcid))
            {
                LocaleId = lcid;

                if (_failingCultures.ContainsKey(LocaleId))
                {
                    return;
                }

                try
                {
                    _ = CultureInfo.GetCultureInfo(LocaleId);
                }
                catch (Exception)
                {
                    _failingCultures.TryAdd(LocaleId, true);
                    return;
                }

                IsValidEvvitorId = !EvvitorTenantId.Equals(Guid.Empty) && !EvvitorVersionId.Equals(Guid.Empty);
            }
        }

        [JsonProperty("id")]
        public virtual string Id
        {
            get
            {
                // Valid ids are rebuilt in canonical form, so parsed input with different GUID
                // casing comes back lower-case.
                return IsValidEvvitorId
                    ? string.Format("{0}.{1}.{2}", EvvitorTenantId, EvvitorVersionId, LocaleId)
                    : _rawIdField;
            }
        }

        [JsonIgnore]
        public bool IsValidEvvitorId { get; private set; }

        [JsonIgnore]
        public int LocaleId { get; }

        [JsonIgnore]
        public Guid EvvitorTenantId { get; }

        [JsonIgnore]
        public Guid EvvitorVersionId { get; }

        /// <summary>
        /// Get a copy of the hash set containing cultures (by their LCID) that are not recognized by the current system.
        /// </summary>
        public static HashSet<int> GetFailingCultures()
        {
            return new HashSet<int>(_failingCultures.Keys);
        }

        /// <summary>
        /// Re-set the static <seealso cref="GetFailingCultures"/>.
        /// </summary>
        public static void ResetFailingCultures()
        {
            _failingCultures.Clear();
        }

        /// <summary>
        /// Dangerously set the ID field.
        /// </summary>
        /// <remarks>
        /// Should only be used if the <c>RawIdField</c> is corrupted and the ID needs to be restored.
        /// Think about a database field accidentally getting corrupted by an external process.
        /// Therefore, e.g., Evvitor itself is not expected to use this method.
        /// </remarks>
        /// <param name="id"></param>
        public void DangerouslySetRawIdField(string id)
        {
            // Marks the id invalid so Id returns this raw value instead of the rebuilt one.
            _rawIdField = id;
            IsValidEvvitorId = false;
        }

        public override string ToString()
        {
            return Id;
        }
    }
}
