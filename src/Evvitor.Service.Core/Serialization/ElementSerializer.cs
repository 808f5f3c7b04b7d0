/*
 * Writes elements as JSON text with the shared EvvitorSerializerSettings, so output matches what
 * ElementDeserializer reads.
 */
using Newtonsoft.Json;
using Evvitor.Service.Core.Data;
using System.Collections.Generic;

namespace Evvitor.Service.Core.Serialization
{
    public static class ElementSerializer
    {
        public static string ToJson(this ElementCollection elementCollection)
        {
            return JsonConvert.SerializeObject(elementCollection, EvvitorSerializerSettings.Default);
        }

        /// <summary>
        /// Wraps the sequence in an ElementCollection and calls the first overload, so both forms
        /// share one output format.
        /// </summary>
        public static string ToJson(this IEnumerable<Element> elements)
        {
            return new ElementCollection(elements).ToJson();
        }
    }
}
