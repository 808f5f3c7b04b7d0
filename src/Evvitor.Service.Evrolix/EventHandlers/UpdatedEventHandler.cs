/*
 * Handles an external-system updated event by passing it to the shared crawler service to update
 * the stored connection state. It returns a redirect result on success or an error result with the
 * exception message on failure. With debug logging enabled, it first logs the event's attributes
 * that have an entry under key 127 as one multi-line message, and any failure there is only
 * logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Primitives;
using Serilog;
using Evvitor.Service.Core.Connector;
using Evvitor.Service.Core.Events;
using Evvitor.Service.Core.EvvitorApi;
using Evvitor.Service.Evrolix.Crawler;

namespace Evvitor.Service.Evrolix.EventHandlers
{
    public class UpdatedEventHandler : IUpdatedEventHandler
    {
        private readonly CrawlersService _crawlersService;

        public UpdatedEventHandler(CrawlersService crawlersService)
        {
            _crawlersService = crawlersService;
        }

        private static void DumpExternalSystemData(ExternalSystemUpdatedEvent updatedEvent)
        {
            try
            {
                var dump = new List<string> { "UpdatedEvent received, dumping data:" };
                Dictionary<string, string> dataMessages;

                // Selects attributes whose value set has key 127 and maps each name to that
                // entry's text. ToDictionary throws on a repeated name, and the catch below
                // handles it.
                dataMessages = updatedEvent.Data.Attributes.Where(x => x.Value.Any(y => y.Key == 127))
                    .ToDictionary(x => x.Key, x => x.Value[127].ToString());
                dump.AddRange(dataMessages.Select(x => $"EXTERNALSYSTEM-ATTRIBUTE: {x.Key}={x.Value}"));

                Log.Debug(String.Join(Environment.NewLine, dump));
            }
            catch (Exception e)
            {
                Log.Error(e, "Error on dumping Evvitor ExternalSystem data");
            }
        }

        public OperationResult HandleEvent(ExternalSystemUpdatedEvent updatedEvent, IDictionary<string, StringValues> headers)
        {
            // The dump runs before the try block, so its own catch must absorb its errors, and
            // nothing from it reaches the result.
            if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
                DumpExternalSystemData(updatedEvent);

            var result = new OperationResult {Type = OperationResult.OperationResultType.CallBackRedirect};
            try
            {
                _crawlersService.UpdateEvvitorConnectionState(updatedEvent);

                Log.Information($"Updated-event for tenant '{updatedEvent.SourceId}'");
            }
            catch (Exception ex)
            {
                var logMessage = $"Error on Updated-event for tenant '{updatedEvent.SourceId}'";

                result.Type = OperationResult.OperationResultType.Error;
                result.Message = $"{logMessage}: {ex.Message}";
                Log.Fatal(ex, logMessage);
            }
            return result;
        }
    }
}
