namespace Evvitor.Service.Core.Events
{
    /// <summary>
    /// The envelope every webhook event shares; the event type picks the concrete class.
    /// </summary>
    public class CloudEvent
    {
        public string EventType { get; set; }

        public string SourceId { get; set; }
    }
}
