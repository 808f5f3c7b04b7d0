using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Polly;
using Polly.Registry;
using Serilog;
using Evvitor.Service.Core.ConfigStore;
using Evvitor.Service.Core.Data;
using Evvitor.Service.Core.Events;
using Evvitor.Service.Core.EvvitorApi;

namespace Evvitor.Service.Evrolix.EvvitorConnection
{
    /// <summary>
    /// The connection of one tenant to the Evvitor API: what the linking gave (URL, API token, role,
    /// the external system's id and custom settings), kept in the config store under keys that start
    /// with the tenant id, and what the API last told about the tenant.
    /// </summary>
    public class EvvitorConnectionState
    {
        private const string CUSTOM_ATTRIBUTE_PREFIX = "custom";
        private const string IASYNCPOLICY_KEY = "IAsyncPolicy";
        private const string ISYNCPOLICY_KEY = "ISyncPolicy";
        private const int INVARIANT_LCID = 127;

        private const string STORE_KEY_APITOKEN = "ApiToken";
        private const string STORE_KEY_CUSTOMATTRIBUTES = "CustomAttributes";
        private const string STORE_KEY_EVVITORURL = "EvvitorUrl";
        private const string STORE_KEY_EXTERNALSYSTEMID = "ExternalSystemId";
        private const string STORE_KEY_ROLE = "Role";

        private static readonly string[] StoreKeys = { STORE_KEY_EVVITORURL, STORE_KEY_APITOKEN, STORE_KEY_ROLE, STORE_KEY_EXTERNALSYSTEMID, STORE_KEY_CUSTOMATTRIBUTES };

        private readonly PolicyRegistry _policyRegistry;
        private EvvitorConnectionErrorStates _linkingErrorState;
        private CustomSettingsBase _settings;

        /// <summary>
        /// From a token-created event: the authorization token's attributes give URL, API token and
        /// role, the external system's attributes its id and custom settings; all is stored.
        /// </summary>
        public EvvitorConnectionState(IConfigStore configStore, TokenCreatedEvent tokenCreated, Func<CustomSettingsBase> customSettingsFactory,
            int? apiTimeoutInSeconds, PolicyRegistry policyRegistry)
            : this(tokenCreated.Data.Storage.Id!.Value, policyRegistry)
        {
            var tokenAttributes = tokenCreated.Data.AuthorizationToken?.Attributes;
            var externalSystemAttributes = tokenCreated.Data.ExternalSystem?.Attributes;
            EvvitorUrl = GetInvariantValue(tokenAttributes, "url");
            ApiToken = GetInvariantValue(tokenAttributes, "token");
            Role = ParseRole(GetInvariantValue(tokenAttributes, "role"));
            ExternalSystemId = GetInvariantValue(externalSystemAttributes, "id");
            CustomAttributes = GetCustomAttributes(externalSystemAttributes);
            SaveToStore(configStore);
            Initialize(customSettingsFactory, apiTimeoutInSeconds);
        }

        /// <summary>
        /// From the config store, for a tenant linked before (for instance before a restart).
        /// </summary>
        public EvvitorConnectionState(IConfigStore configStore, Guid tenantId, Func<CustomSettingsBase> customSettingsFactory,
            int? apiTimeoutInSeconds, PolicyRegistry policyRegistry)
            : this(tenantId, policyRegistry)
        {
            LoadFromStore(configStore);
            Initialize(customSettingsFactory, apiTimeoutInSeconds);
        }

        /// <summary>
        /// From the config store, with the custom settings replaced by those of an updated event and
        /// stored again.
        /// </summary>
        public EvvitorConnectionState(IConfigStore configStore, Guid tenantId, ExternalSystemUpdatedEvent updated, Func<CustomSettingsBase> customSettingsFactory,
            int? apiTimeoutInSeconds, PolicyRegistry policyRegistry)
            : this(tenantId, policyRegistry)
        {
            LoadFromStore(configStore);
            CustomAttributes = GetCustomAttributes(updated.Data.Attributes);
            SaveToStore(configStore);
            Initialize(customSettingsFactory, apiTimeoutInSeconds);
        }

        private EvvitorConnectionState(Guid tenantId, PolicyRegistry policyRegistry)
        {
            TenantId = tenantId;
            _policyRegistry = policyRegistry ?? PolicyRegistryDefaultFactory();
            _linkingErrorState = EvvitorConnectionErrorStates.None;
            CustomAttributes = new Dictionary<string, string>();
        }

        public string ApiToken { get; private set; }

        public IAsyncPolicy AsyncRetryPolicy => _policyRegistry.Get<IAsyncPolicy>(IASYNCPOLICY_KEY);

        /// <summary>
        /// The external system's "custom…" attributes, by attribute name.
        /// </summary>
        public Dictionary<string, string> CustomAttributes { get; private set; }

        public EvvitorConnectionErrorStates ErrorState { get; private set; }

        /// <summary>
        /// Null when the URL or the API token is not valid.
        /// </summary>
        public IEvvitorApi EvvitorApi { get; private set; }

        public string EvvitorUrl { get; private set; }

        public string ExternalSystemId { get; private set; }

        public bool IsConnectionDataValid =>
            Uri.TryCreate(EvvitorUrl, UriKind.Absolute, out var url) && url.Scheme.EqualsToOneOf(Uri.UriSchemeHttp, Uri.UriSchemeHttps) &&
            !string.IsNullOrWhiteSpace(ApiToken);

        public bool IsStateValid => ErrorState == EvvitorConnectionErrorStates.None;

        public EvvitorRole Role { get; private set; }

        /// <summary>
        /// What GET /rest/info last answered; null before the first call.
        /// </summary>
        public Info RuntimeTenantInfo { get; private set; }

        public ISyncPolicy SyncRetryPolicy => _policyRegistry.Get<ISyncPolicy>(ISYNCPOLICY_KEY);

        public Guid TenantId { get; }

        /// <summary>
        /// A registry whose policies run each call once.
        /// </summary>
        public static PolicyRegistry PolicyRegistryDefaultFactory() =>
            new PolicyRegistry
            {
                [ISYNCPOLICY_KEY] = Policy.NoOp(),
                [IASYNCPOLICY_KEY] = Policy.NoOpAsync(),
            };

        /// <summary>
        /// The tenant id that a store key of a connection starts with, as in "&lt;tenant id&gt;.EvvitorUrl".
        /// </summary>
        public static Guid? TryGetTenantIdFromStoreKey(string storeKey)
        {
            var separator = storeKey?.IndexOf('.') ?? -1;
            return separator > 0 && Guid.TryParse(storeKey.Substring(0, separator), out var tenantId) ? tenantId : null;
        }

        public TCustomSettings GetSettings<TCustomSettings>() where TCustomSettings : CustomSettingsBase => (TCustomSettings)_settings;

        /// <summary>
        /// Reads GET /rest/info into RuntimeTenantInfo. Where the linking left the state invalid, the
        /// API cannot be reached or the tenant is not the linked one, ErrorState tells so; the answer
        /// is then invalid, except for another tenant's valid answer.
        /// </summary>
        public async Task<Info> RecallGetTenantInfoAsync()
        {
            ErrorState = _linkingErrorState;
            if (ErrorState != EvvitorConnectionErrorStates.None)
            {
                return RuntimeTenantInfo = new Info();
            }

            try
            {
                RuntimeTenantInfo = await EvvitorApi.GetInfoAsync().ConfigureAwait(false) ?? new Info();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{TenantId}: Cannot read the tenant info from '{EvvitorUrl}'");
                ErrorState = EvvitorConnectionErrorStates.EvvitorApiConnectionTestFailed;
                return RuntimeTenantInfo = new Info();
            }

            if (RuntimeTenantInfo.Tenant != TenantId)
            {
                Log.Error($"{TenantId}: The Evvitor API at '{EvvitorUrl}' belongs to tenant '{RuntimeTenantInfo.Tenant}'");
                ErrorState = EvvitorConnectionErrorStates.RuntimeTenantDoesNotMatchTenantFromLinking;
            }

            return RuntimeTenantInfo;
        }

        public void RemoveFromStore(IConfigStore configStore)
        {
            foreach (var key in StoreKeys)
            {
                configStore.RemoveAsync(StoreKey(key)).Wait();
            }
        }

        private static Dictionary<string, string> GetCustomAttributes(Dictionary<string, Dictionary<int, object>> attributes) =>
            (attributes ?? new Dictionary<string, Dictionary<int, object>>()).Keys
                .Where(x => x.StartsWith(CUSTOM_ATTRIBUTE_PREFIX, StringComparison.Ordinal))
                .ToDictionary(x => x, x => GetInvariantValue(attributes, x));

        private static string GetInvariantValue(Dictionary<string, Dictionary<int, object>> attributes, string name) =>
            attributes != null && attributes.TryGetValue(name, out var values) && values != null && values.TryGetValue(INVARIANT_LCID, out var value)
                ? value?.ToString()
                : null;

        private static EvvitorRole ParseRole(string role) =>
            Enum.TryParse<EvvitorRole>(role, true, out var parsed) && Enum.IsDefined(parsed) ? parsed : EvvitorRole.Invalid;

        /// <summary>
        /// Fills the custom settings from the custom attributes, checks the linking and builds the
        /// API client.
        /// </summary>
        private void Initialize(Func<CustomSettingsBase> customSettingsFactory, int? apiTimeoutInSeconds)
        {
            if (_linkingErrorState == EvvitorConnectionErrorStates.None && Role == EvvitorRole.Invalid)
            {
                _linkingErrorState = EvvitorConnectionErrorStates.UnknownTokenRole;
            }

            _settings = customSettingsFactory?.Invoke();
            if (_settings != null)
            {
                var initialized = true;
                foreach (var property in _settings.GetType().GetProperties())
                {
                    var attribute = property.GetCustomAttribute<EvvitorExternalSystemCustomTypeAttribute>();
                    if (attribute != null && CustomAttributes.TryGetValue(CUSTOM_ATTRIBUTE_PREFIX + (attribute.Name ?? property.Name), out var value))
                    {
                        initialized &= _settings.OnInitializeProperty(property, value);
                    }
                }

                initialized &= _settings.OnAfterPropertyInitialization();
                if (!initialized && _linkingErrorState == EvvitorConnectionErrorStates.None)
                {
                    _linkingErrorState = EvvitorConnectionErrorStates.CouldNotParseOneOrMoreCustomAttribute;
                }
            }

            if (IsConnectionDataValid)
            {
                EvvitorApi = EvvitorApiService.GetEvvitorApi(EvvitorUrl, ApiToken, apiTimeoutInSeconds);
            }
            else if (_linkingErrorState == EvvitorConnectionErrorStates.None)
            {
                _linkingErrorState = EvvitorConnectionErrorStates.GivenEvvitorUrlOrApiTokenInvalid;
            }

            ErrorState = _linkingErrorState;
        }

        private void LoadFromStore(IConfigStore configStore)
        {
            EvvitorUrl = configStore.GetAsync(StoreKey(STORE_KEY_EVVITORURL)).Result;
            if (EvvitorUrl == null)
            {
                _linkingErrorState = EvvitorConnectionErrorStates.ExternalSystemIsNotLinked;
            }

            ApiToken = configStore.GetAsync(StoreKey(STORE_KEY_APITOKEN)).Result;
            Role = ParseRole(configStore.GetAsync(StoreKey(STORE_KEY_ROLE)).Result);
            ExternalSystemId = configStore.GetAsync(StoreKey(STORE_KEY_EXTERNALSYSTEMID)).Result;
            var customAttributes = configStore.GetAsync(StoreKey(STORE_KEY_CUSTOMATTRIBUTES)).Result;
            CustomAttributes = customAttributes == null ? new Dictionary<string, string>() : JsonConvert.DeserializeObject<Dictionary<string, string>>(customAttributes);
        }

        private void SaveToStore(IConfigStore configStore)
        {
            var values = new Dictionary<string, string>
            {
                [STORE_KEY_EVVITORURL] = EvvitorUrl,
                [STORE_KEY_APITOKEN] = ApiToken,
                [STORE_KEY_ROLE] = Role.ToString(),
                [STORE_KEY_EXTERNALSYSTEMID] = ExternalSystemId,
                [STORE_KEY_CUSTOMATTRIBUTES] = JsonConvert.SerializeObject(CustomAttributes),
            };
            foreach (var value in values)
            {
                if (!configStore.AddOrUpdateAsync(StoreKey(value.Key), value.Value).Result)
                {
                    throw new InvalidOperationException($"{TenantId}: The connection could not be stored ('{value.Key}')");
                }
            }
        }

        private string StoreKey(string name) => $"{TenantId}.{name}";
    }
}
