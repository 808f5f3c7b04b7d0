/*
 * Removes a tenant's stored Evrolix settings when its external system is unlinked. The tenant id
 * is taken from the event's storage id and passed to RemoveConfigStoreSettingsAsync. That call's
 * boolean outcome becomes an ack or error OperationResult.
 */
using Microsoft.Extensions.Primitives;
using Serilog;
using Evvitor.Service.Core.ConfigStore;
using Evvitor.Service.Core.Connector;
using Evvitor.Service.Core.Events;
using Evvitor.Service.Core.EvvitorApi;
using Evvitor.Service.SearchProxy.Evrolix.Models;
using System;
using System.Collections.Generic;

namespace Evvitor.Service.SearchProxy.Evrolix.EventHandlers
{
    /// <summary>
    /// Unlinked Event Handler.
    /// </summary>
    public class UnlinkedEventHandler : IUnlinkedEventHandler
    {
        private readonly IConfigStore _configStore;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="configStore">Passed config store.</param>
        public UnlinkedEventHandler(IConfigStore configStore)
        {
            _configStore = configStore ?? throw new ArgumentNullException(nameof(configStore));
        }

        /// <summary>
        /// Handles Event.
        /// </summary>
        /// <param name="unlinkedEvent">Passed Unlinked Event.</param>
        /// <param name="headers">Passed Headers.</param>
        /// <returns>Result of event.</returns>
        public OperationResult HandleEvent(ExternalSystemEvent unlinkedEvent, IDictionary<string, StringValues> headers)
        {
            Log.Information("HandleEvent for UnlinkedEventHandler is called");

            // A null Storage gives a null tenant id, which the remove call rejects with false
            // before touching the store. The call is waited on synchronously because HandleEvent
            // is not async.
            var result = EvroLixExternalSystemData.RemoveConfigStoreSettingsAsync(_configStore, unlinkedEvent.Data.Storage?.Id.ToString()).Result;

            // False also comes back when any single key removal fails, so this error can follow a
            // partial removal.
            if (!result)
            {
                return new OperationResult
                {
                    Message = "Error updating config store",
                    Type = OperationResult.OperationResultType.error
                };
            }

            return new OperationResult
            {
                Message = "Ok",
                Type = OperationResult.OperationResultType.ack
            };
        }
    }
}
