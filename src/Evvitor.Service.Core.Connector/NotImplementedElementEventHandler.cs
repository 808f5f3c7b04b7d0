using System;
using System.Collections.Generic;
using Microsoft.Extensions.Primitives;
using Evvitor.Service.Core.Events;
using Evvitor.Service.Core.EvvitorApi;

namespace Evvitor.Service.Core.Connector
{
    /// <summary>
    /// Registered when the application supplies no element handler, so element and unknown events
    /// throw instead of returning a result.
    /// </summary>
    public class NotImplementedElementEventHandler : IElementEventHandler
    {
        OperationResult IElementEventHandler.HandleEvent(ElementEvent elementEvent,
            IDictionary<string, StringValues> header)
        {
            throw new NotSupportedException();
        }
    }
}
