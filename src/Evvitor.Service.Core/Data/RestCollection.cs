using System.Collections.Generic;
using Newtonsoft.Json;

namespace Evvitor.Service.Core.Data
{
    /// <summary>
    /// A list answer, as the JSON object { "values": [ ... ] }.
    /// </summary>
    public class RestCollection<T>
    {
        public List<T> Values { get; set; } = new List<T>();

        [JsonIgnore]
        public int Count => Values?.Count ?? 0;
    }
}
