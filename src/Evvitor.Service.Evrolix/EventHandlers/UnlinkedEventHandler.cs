/*
 * Handles an unlinked event by removing the connection state keyed by the event's storage id from
 * the shared crawler service. It returns a redirect result on success and an error result carrying
 * the exception text otherwise.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Primitives;
using Serilog;
using Evvitor.Service.Core.Connector;
using Evvitor.Service.Core.Events;
using Evvitor.Service.Core.EvvitorApi;
using Evvitor.Service.Evrolix.Crawler;

namespace Evvitor.Service.Evrolix.EventHandlers
{
    internal class UnlinkedEventHandler : IUnlinkedEventHandler
    {
        private readonly CrawlersService _crawlersService;

        public UnlinkedEventHandler(CrawlersService crawlersService)
        {
            _crawlersService = crawlersService;
        }

        public OperationResult HandleEvent(ExternalSystemEvent unlinkedEvent, IDictionary<string, StringValues> headers)
        {
            var result = new OperationResult {Type = OperationResult.OperationResultType.CallBackRedirect};
            try
            {
                // A missing storage id makes this access throw, and the catch turns that into an
                // Error result instead of letting it propagate.
                _crawlersService.RemoveEvvitorConnectionState(unlinkedEvent.Data.Storage.Id!.Value);

                // The tenant is logged here by storage id, whereas the other handlers use
                // SourceId.
                Log.Information($"Unlinked-event for tenant '{unlinkedEvent.Data.Storage.Id}'");
            }
            catch (Exception ex)
            {
                var logMessage = $"Error on Unlinked-event for tenant '{unlinkedEvent.Data.Storage.Id}'";

                result.Type = OperationResult.OperationResultType.Error;
                result.Message = $"{logMessage}: {ex.Message}";
                
                Log.Fatal(ex, logMessage);
            }
            return result;
        }
    }
}
