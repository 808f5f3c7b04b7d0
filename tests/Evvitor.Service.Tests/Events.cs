using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evvitor.Service.Tests
{
    /// <summary>
    /// Webhook event bodies as the platform posts them.
    /// </summary>
    internal static class Events
    {
        /// <summary>
        /// Attributes as attribute name to (LCID 127 to value); a null value leaves the attribute out.
        /// </summary>
        public static JObject Attributes(params (string Name, object Value)[] attributes) =>
            new JObject(attributes.Where(x => x.Value != null).Select(x => new JProperty(x.Name, new JObject(new JProperty("127", JToken.FromObject(x.Value))))));

        public static StringContent Event(string eventType, object data) =>
            new StringContent(JsonConvert.SerializeObject(new { eventType, sourceId = "tests", data }), Encoding.UTF8, "application/json");
    }
}
