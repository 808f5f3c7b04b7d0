/*
 * Handles element events, the controller's fallback for any unmatched event type, and receives the
 * request's header collection as well.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Primitives;
using Evvitor.Service.Core.Events;
using Evvitor.Service.Core.EvvitorApi;

namespace Evvitor.Service.Core.Connector
{
    public interface IElementEventHandler
    {
        OperationResult HandleEvent(ElementEvent elementEvent, IDictionary<string, StringValues> headers);
    }
}
