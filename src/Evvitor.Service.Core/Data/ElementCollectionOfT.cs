using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Evvitor.Service.Core.Data
{
    /// <summary>
    /// The elements of an answer, as the JSON object { "elements": [ ... ] }.
    /// </summary>
    public class ElementCollection<T> where T : Element
    {
        public ElementCollection()
        {
            Elements = new List<T>();
        }

        public ElementCollection(IEnumerable<T> elements)
        {
            Elements = elements.ToList();
        }

        public List<T> Elements { get; set; }

        [JsonIgnore]
        public int Count => Elements?.Count ?? 0;
    }
}
