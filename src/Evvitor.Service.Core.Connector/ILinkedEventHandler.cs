/*
 * Handles systemLinked events; the returned result's Type sets the response status through
 * GetObjectResult.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Primitives;
using Evvitor.Service.Core.Events;
using Evvitor.Service.Core.EvvitorApi;

namespace Evvitor.Service.Core.Connector
{
    public interface ILinkedEventHandler
    {
        OperationResult HandleEvent(ExternalSystemEvent linkedEvent, IDictionary<string, StringValues> headers);
    }
}
