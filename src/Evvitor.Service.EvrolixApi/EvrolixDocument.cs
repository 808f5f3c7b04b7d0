/*
 * An Evrolix document made of the inherited DocumentId and a map from field name to value list.
 * ContentId, VersionId and HitScoreString each return the first value of their field. They return
 * null when Fields, the field or its value list is missing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace Evvitor.Service.EvrolixApi
{
    [Serializable]
    public class EvrolixDocument : DocumentId
    {
        /// <summary>
        /// Fields stays null here until a subclass assigns it.
        /// </summary>
        protected EvrolixDocument(Guid evvitorTenantId, Guid evvitorVersionId, int lcid)
            : base(evvitorTenantId, evvitorVersionId, lcid)
        {
            /* nop. */
        }

        /// <summary>
        /// Json.NET entry point: the id is parsed by DocumentId's string constructor, and fields is
        /// kept as given, even if null.
        /// </summary>
        [JsonConstructor]
        protected EvrolixDocument(string id, Dictionary<string, List<string>> fields)
            : base(id)
        {
            Fields = fields;
        }

        [JsonIgnore]
        public string ContentId => Fields?.FirstOrDefault(kvp => kvp.Key == "_raw.contentId").Value?.FirstOrDefault();

        [JsonProperty(PropertyName = "fields")]
        public Dictionary<string, List<string>> Fields { get; protected set; }

        /// <summary>
        /// The hit score as a floating point value or 0.0f if none was set.
        /// </summary>
        [JsonIgnore]
        public float HitScore
        {
            get
            {
                var score = HitScoreString;

                // Parsed with the invariant culture, so "1.5" gives 1.5f, while "1,5" or a missing
                // score gives 0.0f.
                return score != null && float.TryParse(score, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)
                    ? value
                    : 0.0f;
            }
        }

        /// <summary>
        /// The hit score field.
        /// </summary>
        [JsonIgnore]
        public string HitScoreString
        {
            get
            {
                // Null when Fields is null, like ContentId and VersionId.
                return Fields == null || !Fields.TryGetValue("hit.score", out var scores)
                    ? null
                    : scores?.FirstOrDefault();
            }
        }

        [JsonIgnore]
        public string VersionId
            => Fields?.FirstOrDefault(kvp => kvp.Key == "_raw.versionId").Value?.FirstOrDefault();
    }
}
