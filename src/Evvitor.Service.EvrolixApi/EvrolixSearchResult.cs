/*
 * Json.NET shape of an Evrolix search response: the "documents" array as EvrolixDocument items and
 * the "metadata" object as EvrolixMetaDocument.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Evvitor.Service.EvrolixApi
{
    [Serializable]
    public class EvrolixSearchResult
    {
        [JsonProperty(PropertyName = "documents")]
        public List<EvrolixDocument> Documents { get; set; }

        [JsonProperty(PropertyName = "metadata")]
        public EvrolixMetaDocument MetaData { get; set; }
    }
}
