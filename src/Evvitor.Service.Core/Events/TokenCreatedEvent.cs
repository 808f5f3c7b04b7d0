namespace Evvitor.Service.Core.Events
{
    /// <summary>
    /// A systemTokenCreated event: the tenant's storage, the new API token and the external system.
    /// </summary>
    public class TokenCreatedEvent : CloudEvent
    {
        public EventData Data { get; set; }

        public class EventData : ExternalSystemEvent.EventData
        {
            public AuthorizationToken AuthorizationToken { get; set; }
        }
    }
}
