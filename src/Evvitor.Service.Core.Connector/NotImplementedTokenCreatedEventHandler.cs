using System;
using System.Collections.Generic;
using Microsoft.Extensions.Primitives;
using Evvitor.Service.Core.Events;
using Evvitor.Service.Core.EvvitorApi;

namespace Evvitor.Service.Core.Connector
{
    /// <summary>
    /// Registered when no token created handler is supplied; calling it always throws
    /// NotSupportedException.
    /// </summary>
    public class NotImplementedTokenCreatedEventHandler : ITokenCreatedEventHandler
    {
        OperationResult ITokenCreatedEventHandler.HandleEvent(TokenCreatedEvent tokenCreatedEvent,
            IDictionary<string, StringValues> headers)
        {
            throw new NotSupportedException();
        }
    }
}
