using Microsoft.Extensions.Primitives;
using Serilog;
using Evvitor.Service.Core.Connector;
using Evvitor.Service.Core.Events;
using Evvitor.Service.Core.EvvitorApi;
using System.Collections.Generic;

namespace Evvitor.Service.SearchProxy.Evrolix.EventHandlers
{
    /// <summary>
    /// Token Created Event.
    /// </summary>
    public class TokenCreatedEventHandler : ITokenCreatedEventHandler
    {
        /// <summary>
        /// Handles Event.
        /// </summary>
        /// <param name="tokenCreatedEvent">Passed Token Created Event.</param>
        /// <param name="headers">Passed Headers.</param>
        /// <returns>Result of event.</returns>
        public OperationResult HandleEvent(TokenCreatedEvent tokenCreatedEvent, IDictionary<string, StringValues> headers)
        {
            // Token-created events are only logged and acknowledged; nothing is stored or
            // validated.
            Log.Information("HandleEvent for TokenCreatedEventHandler is called");
            // Always returns ack, so the caller never sees an error from this handler.
            return new OperationResult
            {
                Message = "Ok",
                Type = OperationResult.OperationResultType.ack
            };
        }
    }
}
