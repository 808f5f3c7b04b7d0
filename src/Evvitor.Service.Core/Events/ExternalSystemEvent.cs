/*
 * Carries the tenant's storage and the linked external system as the event data.
 */
namespace Evvitor.Service.Core.Events
{
    /// <summary>
    /// A systemLinked or systemUnlinked event.
    /// </summary>
    public class ExternalSystemEvent : CloudEvent
    {
        public EventData Data { get; set; }

        /// <summary>
        /// TokenCreatedEvent's data derives from this class and adds the authorization token.
        /// </summary>
        public class EventData
        {
            public Storage Storage { get; set; }

            public ExternalSystem ExternalSystem { get; set; }
        }
    }
}
