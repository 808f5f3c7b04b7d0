/*
 * Rewrites a tenant's stored Evrolix settings when its external system's attributes change. Unlike
 * the link event, this event carries no storage id. The tenant id is instead recovered from the
 * config store by finding which key holds the incoming id attribute. The filled
 * EvroLixExternalSystemData then saves itself, and the outcome becomes an ack or error
 * OperationResult.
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
    /// Updated Event Handler.
    /// </summary>
    public class UpdatedEventHandler : IUpdatedEventHandler
    {
        private readonly IConfigStore _configStore;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="configStore">Passed config store.</param>
        public UpdatedEventHandler(IConfigStore configStore)
        {
            // Rejects a null store at construction, so HandleEvent needs no check.
            _configStore = configStore ?? throw new ArgumentNullException(nameof(configStore));
        }

        /// <summary>
        /// Handles External System Updated Event.
        /// </summary>
        /// <param name="updatedEvent">Passed Updated Event.</param>
        /// <param name="headers">Passed Headers.</param>
        /// <returns>Result of event.</returns>
        public OperationResult HandleEvent(ExternalSystemUpdatedEvent updatedEvent, IDictionary<string, StringValues> headers)
        {
            Log.Information("HandleEvent for LinkedEventHandler is called");

            var externalSystemData = new EvroLixExternalSystemData();

            // Id is read first among the attributes because it is the value used below to find the
            // tenant.
            if (updatedEvent.Data.Attributes.TryGetValue("id", out var attributeValue))
            {
                externalSystemData.Id = attributeValue[127].ToString();
            }

            if (updatedEvent.Data.Attributes.TryGetValue("customEvrolixUrl", out attributeValue))
            {
                externalSystemData.EvrolixUrl = attributeValue[127].ToString();
            }

            if (updatedEvent.Data.Attributes.TryGetValue("customEvrolixLicensekey", out attributeValue))
            {
                externalSystemData.EvrolixLicensekey = attributeValue[127].ToString();
            }

            if (updatedEvent.Data.Attributes.TryGetValue("customSearchFilterAttributeType", out attributeValue))
            {
                // Same JSON array format as on link. A missing or empty list makes the update
                // fail.
                externalSystemData.SearchFilterAttributeTypes = JsonConvert.DeserializeObject<List<string>>(attributeValue[127].ToString());
            }

            // GetEvvitorTenantId returns the part before the first dot of the first key whose
            // value equals Id. For example, a stored key "t1.<suffix>" holding "42" yields "t1"
            // for Id "42". If no key matches it returns null, and the update then fails.
            externalSystemData.EvvitorTenantId = EvroLixExternalSystemData.GetEvvitorTenantId(_configStore, externalSystemData.Id);

            // Waited on synchronously, as in the link handler, because HandleEvent returns a plain
            // OperationResult.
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
