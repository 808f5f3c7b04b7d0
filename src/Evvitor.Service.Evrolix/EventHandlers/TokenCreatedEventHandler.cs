/*
 * Handles a token-created event by registering a connection state with the shared crawler service,
 * then returns a redirect result, or an error result carrying the exception text if registration
 * fails. When debug logging is on, it first logs, as one multi-line message, the
 * authorization-token and external-system attributes that have an entry under key 127.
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
    internal class TokenCreatedEventHandler : ITokenCreatedEventHandler
    {
        private readonly CrawlersService _crawlersService;

        public TokenCreatedEventHandler(CrawlersService crawlersService)
        {
            _crawlersService = crawlersService;
        }

        private static void DumpTokenData(TokenCreatedEvent tokenCreatedEvent)
        {
            try
            {
                var dump = new List<string> { "TokenCreatedEvent received, dumping data:" };
                Dictionary<string, string> dataMessages;

                // Keeps only attributes whose value set contains key 127 and maps each attribute
                // name to that entry's text. ToDictionary throws on a repeated name, and the catch
                // below absorbs that.
                dataMessages = tokenCreatedEvent.Data.AuthorizationToken.Attributes.Where(x => x.Value.Any(y => y.Key == 127))
                    .ToDictionary(x => x.Key, x => x.Value[127].ToString());
                dump.AddRange(dataMessages.Select(x => $"AUTHORIZATION-ATTRIBUTE: {x.Key}={x.Value}"));

                dataMessages = tokenCreatedEvent.Data.ExternalSystem.Attributes.Where(x => x.Value.Any(y => y.Key == 127))
                    .ToDictionary(x => x.Key, x => x.Value[127].ToString());
                dump.AddRange(dataMessages.Select(x => $"EXTERNALSYSTEM-ATTRIBUTE: {x.Key}={x.Value}"));

                Log.Debug(String.Join(Environment.NewLine, dump));
            }
            catch (Exception e)
            {
                // Any failure while dumping, such as a null Data, AuthorizationToken or
                // ExternalSystem, is logged and swallowed so the event is still handled.
                Log.Error(e, "Error on dumping Evvitor ExternalSystem data");
            }
        }

        public OperationResult HandleEvent(TokenCreatedEvent tokenCreatedEvent, IDictionary<string, StringValues> headers)
        {
            // Checked first so the dump lists are built only when debug output would be written.
            if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
                DumpTokenData(tokenCreatedEvent);

            // Starts as a redirect result. Only the catch below changes it to Error, and
            // exceptions are not rethrown to the caller.
            var result = new OperationResult {Type = OperationResult.OperationResultType.CallBackRedirect};
            try
            {
                _crawlersService.AddEvvitorConnectionState(tokenCreatedEvent);

                Log.Information($"TokenCreated-event for tenant '{tokenCreatedEvent.SourceId}'");
            }
            catch (Exception ex)
            {
                var logMessage = $"Error on TokenCreated-event for tenant '{tokenCreatedEvent.SourceId}'";

                result.Type = OperationResult.OperationResultType.Error;
                result.Message = $"{logMessage}: {ex.Message}";
                
                Log.Fatal(ex, logMessage);
            }
            return result;
        }
    }
}
