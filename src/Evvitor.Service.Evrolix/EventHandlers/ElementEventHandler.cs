/*
 * Passes the event's storage id, as the tenant, and its elements, wrapped in an ElementCollection,
 * to the crawlers service, then logs the event type. The result starts as CallBackRedirect and
 * comes back unchanged on success. Any exception becomes an Error result whose message joins the
 * log text and the exception message; the exception is logged as fatal and is not rethrown.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Primitives;
using Serilog;
using Evvitor.Service.Core.Connector;
using Evvitor.Service.Core.Data;
using Evvitor.Service.Core.Events;
using Evvitor.Service.Core.EvvitorApi;
using Evvitor.Service.Evrolix.Crawler;

namespace Evvitor.Service.Evrolix.EventHandlers
{
    /// <summary>
    /// Turns an element event into indexing the elements it names, at once.
    /// </summary>
    internal class ElementEventHandler : IElementEventHandler
    {
        private readonly CrawlersService _crawlersService;

        public ElementEventHandler(CrawlersService crawlersService)
        {
            _crawlersService = crawlersService;
        }

        public OperationResult HandleEvent(ElementEvent elementEvent, IDictionary<string, StringValues> headers)
        {
            var result = new OperationResult {Type = OperationResult.OperationResultType.CallBackRedirect};
            try
            {
                // A null Data, Storage or Id throws here, and the catch below reports that as an
                // Error result.
                _crawlersService.CrawlOverChangedElementsTriggeredByEvent(elementEvent.Data.Storage.Id!.Value, new ElementCollection(elementEvent.Data.Elements));

                Log.Information($"Element-event '{elementEvent.EventType}' for tenant '{elementEvent.Data.Storage.Id}'");
            }
            catch (Exception ex)
            {
                // Null-conditional access, because Data or Storage may be the very null that
                // caused the failure.
                var logMessage = $"Error on element-event '{elementEvent.EventType}' for tenant '{elementEvent.Data?.Storage?.Id}'";

                result.Type = OperationResult.OperationResultType.Error;
                result.Message = $"{logMessage}: {ex.Message}";

                Log.Fatal(ex, logMessage);
            }
            return result;
        }
    }
}
