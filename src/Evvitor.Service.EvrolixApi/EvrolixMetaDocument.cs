using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Evvitor.Service.EvrolixApi
{
    /// <summary>
    /// This class is used to describe the meta data of an Evrolix search result.
    /// </summary>
    public class EvrolixMetaDocument : EvrolixDocument
    {
        private readonly string _id;

        /// <summary>
        /// Built with empty GUIDs only to satisfy the base, which leaves it invalid; Id is
        /// overridden to return the deserialized value.
        /// </summary>
        [JsonConstructor]
        public EvrolixMetaDocument(string id)
            : base(
                Guid.Empty,
                Guid.Empty,
                CultureInfo.InvariantCulture.LCID)
        {
            _id = id;
        }

        [JsonProperty("id")]
        public override string Id => _id;
    }
}
