using System;

namespace Evvitor.Service.Core.Events
{
    /// <summary>
    /// The tenant's storage an event comes from; its id is the tenant id.
    /// </summary>
    public class Storage
    {
        public Guid? Id { get; set; }
    }
}
