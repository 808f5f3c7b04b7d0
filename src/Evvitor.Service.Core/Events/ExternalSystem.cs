using System;
using System.Collections.Generic;

namespace Evvitor.Service.Core.Events
{
    /// <summary>
    /// The linked external system, with its attributes as attribute name to (LCID to value).
    /// </summary>
    public class ExternalSystem
    {
        public Guid? Id { get; set; }

        public Dictionary<string, Dictionary<int, object>> Attributes { get; set; } = new Dictionary<string, Dictionary<int, object>>();
    }
}
