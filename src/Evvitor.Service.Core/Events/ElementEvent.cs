using System.Collections.Generic;
using Evvitor.Service.Core.Data;

namespace Evvitor.Service.Core.Events
{
    /// <summary>
    /// Any other event: the elements of the tenant's storage that changed.
    /// </summary>
    public class ElementEvent : CloudEvent
    {
        public EventData Data { get; set; }

        public class EventData
        {
            public Storage Storage { get; set; }

            public List<Element> Elements { get; set; } = new List<Element>();
        }
    }
}
