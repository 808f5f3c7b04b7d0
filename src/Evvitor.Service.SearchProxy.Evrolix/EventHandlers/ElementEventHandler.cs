using Microsoft.Extensions.Primitives;
using Serilog;
using Evvitor.Service.Core.Connector;
using Evvitor.Service.Core.Events;
using Evvitor.Service.Core.EvvitorApi;
using System.Collections.Generic;

namespace Evvitor.Service.SearchProxy.Evrolix.EventHandlers
{
    /// <summary>
    /// Element Event Handler.
    /// </summary>
    public class ElementEventHandler : IElementEventHandler
    {
        /// <summary>
        /// Handles Event.
        /// </summary>
        /// <param name="elementEvent">Passed Element Event.</param>
        /// <param name="headers">Passed Headers.</param>
        /// <returns>Result of event.</returns>
        public OperationResult HandleEvent(ElementEvent elementEvent, IDictionary<string, StringValues> headers)
        {
            // Element events are only logged and always acknowledged; nothing is stored.
            Log.Information("HandleEvent for ElemenetEventHandler is called");
            // Returning ack tells the caller the event was handled, even though no work is done.
            return new OperationResult
            {
                Message = "Ok",
                Type = OperationResult.OperationResultType.ack
            };
        }
    }
}
