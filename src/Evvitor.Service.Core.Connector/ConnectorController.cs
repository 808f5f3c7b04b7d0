/*
 * Receives an event posted as JSON to the site root, deserializes it and dispatches it on its
 * EventType to one of five handlers injected through the constructor, normally those registered by
 * AddConnectorService. Each branch casts the event to the type its handler takes and passes it
 * along with the request headers. It then turns the returned OperationResult into the HTTP
 * response, through GetObjectResult in every branch but the updated one. Exactly one handler is
 * called per request.
 */
using System.IO;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Evvitor.Service.Core.Events;
using Evvitor.Service.Core.EvvitorApi;
using Evvitor.Service.Core.Serialization;

namespace Evvitor.Service.Core.Connector
{
    public class ConnectorController : ControllerBase
    {
        /// <summary>
        /// The four event-type strings matched against EventType; any other value, null included,
        /// falls to the default element branch.
        /// </summary>
        private const string SYSTEM_LINKED_EVENT = "systemLinked";
        private const string SYSTEM_TOKEN_CREATED_EVENT = "systemTokenCreated";
        private const string SYSTEM_UNLINKED_EVENT = "systemUnlinked";
        private const string SYSTEM_UPDATED_EVENT = "systemUpdated";
        /// <summary>
        /// Stored as injected, without null checks; each switch branch tests its own handler before
        /// calling it.
        /// </summary>
        private readonly IElementEventHandler _elementEventHandler;
        private readonly ILinkedEventHandler _linkedEventHandler;
        private readonly ITokenCreatedEventHandler _tokenCreatedEventHandler;
        private readonly IUnlinkedEventHandler _unlinkedEventHandler;
        private readonly IUpdatedEventHandler _updatedEventHandler;

        public ConnectorController(ILinkedEventHandler linkedEventHandler, IUnlinkedEventHandler unlinkedEventHandler,
            IUpdatedEventHandler updatedEventHandler, ITokenCreatedEventHandler tokenCreatedEventHandler,
            IElementEventHandler elementEventHandler)
        {
            _linkedEventHandler = linkedEventHandler;
            _unlinkedEventHandler = unlinkedEventHandler;
            _updatedEventHandler = updatedEventHandler;
            _tokenCreatedEventHandler = tokenCreatedEventHandler;
            _elementEventHandler = elementEventHandler;
        }

        /// <summary>
        /// The leading slash makes this an absolute route, so the action answers POSTs to the site
        /// root regardless of any controller-level prefix.
        /// </summary>
        [HttpPost("/")]
        public ObjectResult Connect()
        {
            string body;
            // The body is read fully as UTF-8 and blocked on with Result, which keeps the action
            // synchronous; disposing the reader also disposes the request body stream.
            using (var reader = new StreamReader(Request.Body, Encoding.UTF8))
            {
                body = reader.ReadToEndAsync().Result;
            }
            // No try/catch surrounds deserialization or the handler calls, so anything they throw,
            // such as a NotImplemented handler's NotSupportedException, leaves the action.
            var cloudEvent = EventDeserializer.FromJson(body);

            switch (cloudEvent.EventType)
            {
                case SYSTEM_LINKED_EVENT:
                {
                    // If the deserializer returns another type for this EventType, the cast throws
                    // InvalidCastException.
                    var linkedEvent = (ExternalSystemEvent) cloudEvent;
                    // A null handler yields Unexpected_Error, which GetObjectResult maps to 500.
                    OperationResult result = _linkedEventHandler != null
                        ? _linkedEventHandler.HandleEvent(linkedEvent, Request.Headers)
                        : new OperationResult
                        {
                            Message = "No linked handler provided.",
                            Type = OperationResult.OperationResultType.Unexpected_Error
                        };

                    return result.GetObjectResult();
                }
                case SYSTEM_UNLINKED_EVENT:
                {
                    var unlinkedEvent = (ExternalSystemEvent) cloudEvent;
                    OperationResult result = _unlinkedEventHandler != null
                        ? _unlinkedEventHandler.HandleEvent(unlinkedEvent, Request.Headers)
                        : new OperationResult
                        {
                            Message = "No unlinked handler provided.",
                            Type = OperationResult.OperationResultType.Unexpected_Error
                        };

                    return result.GetObjectResult();
                }
                case SYSTEM_TOKEN_CREATED_EVENT:
                {
                    var createdEvent = (TokenCreatedEvent) cloudEvent;
                    OperationResult result = _tokenCreatedEventHandler != null
                        ? _tokenCreatedEventHandler.HandleEvent(createdEvent, Request.Headers)
                        : new OperationResult
                        {
                            Message = "No token created handler provided.",
                            Type = OperationResult.OperationResultType.Unexpected_Error
                        };

                    return result.GetObjectResult();
                }
                case SYSTEM_UPDATED_EVENT:
                {
                    var updatedEvent = (ExternalSystemUpdatedEvent) cloudEvent;
                    // Here the status does not come from the result's Type: a handler's result is
                    // wrapped in 202 Accepted whatever it says, and a missing handler gives 404.
                    return _updatedEventHandler != null
                        ? (ObjectResult) Accepted(_updatedEventHandler.HandleEvent(updatedEvent, Request.Headers))
                        : NotFound(new OperationResult
                        {
                            Message = "No updated handler provided.",
                            Type = OperationResult.OperationResultType.Unexpected_Error
                        });
                }
                default:
                {
                    // The cast throws InvalidCastException unless the deserialized object is an
                    // ElementEvent or derives from it.
                    var elementEvent = (ElementEvent) cloudEvent;
                    OperationResult result = _elementEventHandler != null
                        ? _elementEventHandler.HandleEvent(elementEvent, Request.Headers)
                        : new OperationResult
                        {
                            Message = "No element handler provided.",
                            Type = OperationResult.OperationResultType.Unexpected_Error
                        };

                    return result.GetObjectResult();
                }
            }
        }
    }
}
