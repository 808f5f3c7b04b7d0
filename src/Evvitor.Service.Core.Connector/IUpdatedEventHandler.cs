/*
 * Handles systemUpdated events; the controller wraps the returned result in 202 Accepted whatever
 * its Type.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Primitives;
using Evvitor.Service.Core.Events;
using Evvitor.Service.Core.EvvitorApi;

namespace Evvitor.Service.Core.Connector
{
    public interface IUpdatedEventHandler
    {
        OperationResult HandleEvent(ExternalSystemUpdatedEvent updatedEvent, IDictionary<string, StringValues> headers);
    }
}
