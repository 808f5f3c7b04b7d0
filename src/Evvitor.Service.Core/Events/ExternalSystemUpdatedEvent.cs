namespace Evvitor.Service.Core.Events
{
    /// <summary>
    /// A systemUpdated event; its data is the external system with its new attributes.
    /// </summary>
    public class ExternalSystemUpdatedEvent : CloudEvent
    {
        public ExternalSystem Data { get; set; }
    }
}
