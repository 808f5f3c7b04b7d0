/*
 * Turns JSON text into the platform's element and content model types. Each method reads with the
 * shared EvvitorSerializerSettings instance, so the camel-case names and converters match those
 * used when writing.
 */
using Newtonsoft.Json;
using Evvitor.Service.Core.Data;

namespace Evvitor.Service.Core.Serialization
{
    public static class ElementDeserializer
    {
        /// <summary>
        /// Reads JSON text into a plain ElementCollection.
        /// </summary>
        public static ElementCollection FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ElementCollection>(json, EvvitorSerializerSettings.Default);
        }

        public static ContentModelCollection FromJsonContentModelCollection(string json)
        {
            return JsonConvert.DeserializeObject<ContentModelCollection>(json, EvvitorSerializerSettings.Default);
        }

        /// <summary>
        /// Uses the same generic shape that GetContentAsync returns, so content text can be read
        /// into matching objects.
        /// </summary>
        public static ElementCollection<Element<ElementContentProperties>> FromJsonElementContentCollection(string json)
        {
            return JsonConvert.DeserializeObject<ElementCollection<Element<ElementContentProperties>>>(json, EvvitorSerializerSettings.Default);
        }

        /// <summary>
        /// Matches the reply type of CreateOrUpdateContentAsync.
        /// </summary>
        public static ResponseContentShapeInfoCollection FromJsonResponseContentShapeInfoCollection(string json)
        {
            return JsonConvert.DeserializeObject<ResponseContentShapeInfoCollection>(json, EvvitorSerializerSettings.Default);
        }
    }
}
