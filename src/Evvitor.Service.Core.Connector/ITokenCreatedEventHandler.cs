/*
 * Handles systemTokenCreated events; the controller turns the returned result into the response
 * status through GetObjectResult.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Primitives;
using Evvitor.Service.Core.Events;
using Evvitor.Service.Core.EvvitorApi;

namespace Evvitor.Service.Core.Connector
{
    public interface ITokenCreatedEventHandler
    {
        OperationResult HandleEvent(TokenCreatedEvent tokenCreatedEvent, IDictionary<string, StringValues> headers);
    }
}
