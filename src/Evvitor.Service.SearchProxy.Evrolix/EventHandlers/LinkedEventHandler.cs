/*
 * Turns a link event into stored Evrolix settings for one tenant. It builds an
 * EvroLixExternalSystemData from two sources: the event's storage id and the external system's
 * attributes. That object then writes its values to the config store, and the boolean outcome is
 * mapped to an ack or error OperationResult.
 */
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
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
    /// Linked Event Handler.
    /// </summary>
    public class LinkedEventHandler : ILinkedEventHandler
    {
        private readonly IConfigStore _configStore;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="configStore">Passed config store.</param>
        public LinkedEventHandler(IConfigStore configStore)
        {
            // Fails at construction on a null store, so HandleEvent can use it without checks.
            _configStore = configStore ?? throw new ArgumentNullException(nameof(configStore));
        }

        /// <summary>
        /// Handles Event.
        /// </summary>
        /// <param name="linkedEvent">Passed Linked Event.</param>
        /// <param name="headers">Passed Headers.</param>
        /// <returns>Result of event.</returns>
        public OperationResult HandleEvent(ExternalSystemEvent linkedEvent, IDictionary<string, StringValues> headers)
        {
            Log.Information("HandleEvent for LinkedEventHandler is called");

            // The tenant id comes from the storage id. When Storage is null it stays null,
            // UpdateConfigStoreSettingsAsync returns false, and the handler answers with an error.
            var externalSystemData = new EvroLixExternalSystemData()
            {
                EvvitorTenantId = linkedEvent.Data.Storage?.Id.ToString()
            };

            // An absent attribute leaves its property null. Only a missing URL or filter list
            // makes the later update fail, because Id and the license key are not checked there.
            if (linkedEvent.Data.ExternalSystem.Attributes.TryGetValue("id", out var attributeValue))
            {
                externalSystemData.Id = attributeValue[127].ToString();
            }

            if (linkedEvent.Data.ExternalSystem.Attributes.TryGetValue("customEvrolixUrl", out attributeValue))
            {
                externalSystemData.EvrolixUrl = attributeValue[127].ToString();
            }

            if (linkedEvent.Data.ExternalSystem.Attributes.TryGetValue("customEvrolixLicensekey", out attributeValue))
            {
                externalSystemData.EvrolixLicensekey = attributeValue[127].ToString();
            }

            if (linkedEvent.Data.ExternalSystem.Attributes.TryGetValue("customSearchFilterAttributeType", out attributeValue))
            {
                // The attribute holds a JSON array of strings, so ["a","b"] becomes a two-item
                // list. An empty array also makes the update fail.
                externalSystemData.SearchFilterAttributeTypes = JsonConvert.DeserializeObject<List<string>>(attributeValue[127].ToString());
            }

            // Blocks on the task because HandleEvent returns a plain OperationResult rather than a
            // task.
            bool result = externalSystemData.UpdateConfigStoreSettingsAsync(_configStore).Result;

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
