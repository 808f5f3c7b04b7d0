/*
 * Logs the tenant of a linked event and answers with a callback-redirect result, without reading
 * or writing any store.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Primitives;
using Serilog;
using Evvitor.Service.Core.Connector;
using Evvitor.Service.Core.Events;
using Evvitor.Service.Core.EvvitorApi;

namespace Evvitor.Service.Evrolix.EventHandlers
{
    /// <summary>
    /// Acknowledges a linked event: the connection comes with the token-created event.
    /// </summary>
    internal class LinkedEventHandler : ILinkedEventHandler
    {
        public OperationResult HandleEvent(ExternalSystemEvent linkedEvent, IDictionary<string, StringValues> headers)
        {
            // The null-conditional chain logs an empty tenant id when Data or Storage is missing,
            // instead of throwing.
            Log.Information($"Linked-event for tenant '{linkedEvent.Data?.Storage?.Id}'");
            return new OperationResult {Type = OperationResult.OperationResultType.CallBackRedirect};
        }
    }
}
