using System.Collections.Generic;
using Newtonsoft.Json;

namespace Evvitor.Service.EvrolixApi
{
    /// <summary>
    /// This class is used to convert documents for the Evrolix API /convert endpoint.
    /// </summary>
    public class ConvertedEvrolixDocument : MappedEvrolixDocument
    {
        /// <summary>
        /// Only JSON deserialization creates instances; the id string goes through DocumentId
        /// parsing, so a malformed id keeps its raw text and is not a valid Evvitor id.
        /// </summary>
        [JsonConstructor]
        private ConvertedEvrolixDocument(string id, Dictionary<string, List<string>> fields)
            : base(id, fields)
        {
            /* nop. */
        }

        /// <summary>
        /// After converting a Evvitor document, add or set extracted index fields to the resulting Evrolix document.
        /// <para />
        /// Note, that no attempts are made to sanitize the fields nor are existing fields protected.
        /// Field names are not sanitized in any way.
        /// </summary>
        /// <param name="fieldItems">array of key-value pair(s) used for extracted index fields</param>
        public void AddIndexerFields(params KeyValuePair<string, List<string>>[] fieldItems)
        {
            // Later pairs win: a duplicate key in the same call overwrites the earlier value, and
            // existing fields such as "_raw.tenantId" can be replaced.
            foreach (KeyValuePair<string, List<string>> fieldItem in fieldItems)
            {
                Fields[fieldItem.Key] = fieldItem.Value;
            }
        }
    }
}
