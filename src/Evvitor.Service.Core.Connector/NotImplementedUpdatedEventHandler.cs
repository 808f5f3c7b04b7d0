using System;
using System.Collections.Generic;
using Microsoft.Extensions.Primitives;
using Evvitor.Service.Core.Events;
using Evvitor.Service.Core.EvvitorApi;

namespace Evvitor.Service.Core.Connector
{
    /// <summary>
    /// Registered when no updated handler is supplied; the controller then never sees a null
    /// handler for this event.
    /// </summary>
    public class NotImplementedUpdatedEventHandler : IUpdatedEventHandler
    {
        public OperationResult HandleEvent(ExternalSystemUpdatedEvent updatedEvent,
            IDictionary<string, StringValues> headers)
        {
            throw new NotSupportedException();
        }
    }
}
