/*
 * Turns a JSON event into a CloudEvent subclass chosen by its event type.
 */
using Newtonsoft.Json;
using Evvitor.Service.Core.Events;

namespace Evvitor.Service.Core.Serialization
{
    public static class EventDeserializer
    {
        /// <summary>
        /// Parses the text twice: first as a base CloudEvent just to read EventType, then again as
        /// the chosen subclass. Both passes use Json.NET defaults, not EvvitorSerializerSettings.
        /// </summary>
        public static CloudEvent FromJson(string json)
        {
            var evnt = JsonConvert.DeserializeObject<CloudEvent>(json);

            switch (evnt.EventType)
            {
                // Linked and unlinked share ExternalSystemEvent.
                case "systemLinked":
                case "systemUnlinked":
                    return JsonConvert.DeserializeObject<ExternalSystemEvent>(json);
                case "systemTokenCreated":
                    return JsonConvert.DeserializeObject<TokenCreatedEvent>(json);
                case "systemUpdated":
                    return JsonConvert.DeserializeObject<ExternalSystemUpdatedEvent>(json);
                // Any type not listed here is read as an ElementEvent.
                default:
                    return JsonConvert.DeserializeObject<ElementEvent>(json);
            }
        }
    }
}
