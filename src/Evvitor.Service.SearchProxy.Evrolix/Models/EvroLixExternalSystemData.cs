/*
 * Holds one tenant's Evrolix connection settings and maps them to and from a key-value config
 * store. Every key is the tenant id, a dot and a per-setting suffix, so the tenant id both
 * namespaces the entries and is stored as one of them. The instance method validates and writes
 * five entries. The static helpers read single entries, resolve a tenant id from a stored value,
 * or delete the same five entries. Each multi-step method stops at the first store call that
 * reports failure.
 */
using Newtonsoft.Json;
using Evvitor.Service.Core.ConfigStore;
using Evvitor.Service.SearchProxy.Evrolix.Constants;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Evvitor.Service.SearchProxy.Evrolix.Models
{
    /// <summary>
    /// External System Data Object.
    /// </summary>
    public class EvroLixExternalSystemData
    {
        /// <summary>
        /// Represents Id field.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Evrolix License Key.
        /// </summary>
        public string EvrolixLicensekey { get; set; }

        /// <summary>
        /// EvroLix Url.
        /// </summary>
        public string EvrolixUrl { get; set; }

        /// <summary>
        /// Search Filter Attribute Types.
        /// </summary>
        public List<string> SearchFilterAttributeTypes { get; set; }

        /// <summary>
        /// Represents EvvitorTenantId field and is used for Key in configstore.
        /// </summary>
        public string EvvitorTenantId { get; set; }


        /// <summary>
        /// Update config store settings.
        /// </summary>
        /// <param name="configStore">Passed config store.</param>
        /// <returns>Result if config store set.</returns>
        public async Task<bool> UpdateConfigStoreSettingsAsync(IConfigStore configStore)
        {
            // Required fields are checked before any write, so a rejected object leaves the store
            // untouched. Id and the license key are not required.
            if (string.IsNullOrWhiteSpace(EvvitorTenantId))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(EvrolixUrl))
            {
                return false;
            }

            if (SearchFilterAttributeTypes == null || SearchFilterAttributeTypes.Count == 0)
            {
                return false;
            }

            // Writes run in a fixed order and the method returns at the first false, so entries
            // already written stay in the store. For example, a failing URL write leaves the ID,
            // tenant id and license key entries updated.
            var result = await configStore.AddOrUpdateAsync(EvvitorTenantId + "." + EvrolixConfigurationKeys.ID, Id);

            if (!result)
            {
                return false;
            }

            result = await configStore.AddOrUpdateAsync(EvvitorTenantId + "." + EvrolixConfigurationKeys.EVVITOR_TENANT_ID, EvvitorTenantId);

            if (!result)
            {
                return false;
            }

            // This key uses a literal suffix instead of a constant. GetEvrolixLicensekey and
            // RemoveConfigStoreSettingsAsync repeat the same literal, so all three must change
            // together. A null license key is stored as an empty string.
            result = await configStore.AddOrUpdateAsync(EvvitorTenantId + ".9741E0CF4CD6480F9D3B2D72D95F5FB2_EVROLIX_LICENSEKEY", EvrolixLicensekey ?? string.Empty);

            if (!result)
            {
                return false;
            }

            result = await configStore.AddOrUpdateAsync(EvvitorTenantId + "." + EvrolixConfigurationKeys.EVROLIX_URL, EvrolixUrl);

            if (!result)
            {
                return false;
            }

            // The list is stored as a JSON array string, which GetSearchFilterAttributeTypes
            // parses back into a list.
            result = await configStore.AddOrUpdateAsync(EvvitorTenantId + "." + EvrolixConfigurationKeys.SEARCH_FILTER_ATTRIBUTE_TYPES, JsonConvert.SerializeObject(SearchFilterAttributeTypes));

            if (!result)
            {
                return false;
            }

            return true;
        }

        internal static async Task<string> GetId(IConfigStore configStore, string evvitorTenantId)
        {
            var result = await configStore.GetAsync(evvitorTenantId + "." + EvrolixConfigurationKeys.ID);

            return result;
        }

        internal static async Task<string> GetEvrolixLicensekey(IConfigStore configStore, string evvitorTenantId)
        {
            var result = await configStore.GetAsync(evvitorTenantId + ".9741E0CF4CD6480F9D3B2D72D95F5FB2_EVROLIX_LICENSEKEY");

            return result;
        }

        internal static async Task<string> GetEvrolixUrl(IConfigStore configStore, string evvitorTenantId)
        {
            var result = await configStore.GetAsync(evvitorTenantId + "." + EvrolixConfigurationKeys.EVROLIX_URL);

            return result;
        }

        internal static async Task<List<string>> GetSearchFilterAttributeTypes(IConfigStore configStore, string evvitorTenantId)
        {
            var result = await configStore.GetAsync(evvitorTenantId + "." + EvrolixConfigurationKeys.SEARCH_FILTER_ATTRIBUTE_TYPES);

            return JsonConvert.DeserializeObject<List<string>>(result);
        }

        internal static string GetEvvitorTenantId(IConfigStore configStore, string id)
        {
            // Waits synchronously on the lookup so the non-async update handler can use the result
            // directly.
            IEnumerable<string> result = configStore.FindByValueAsync(id).Result;
            IEnumerable<string[]> splittedResult = result.Select(s => s.Split('.'));
            // Keys without a dot cannot belong to a tenant and are dropped. Only the text before
            // the first dot is kept, so this recovers only tenant ids that contain no dot. If
            // several keys match, the store's enumeration order decides which tenant is returned.
            IEnumerable<string[]> cleanedResult = splittedResult.Where(p => p.Length > 1);
            IEnumerable<string> firsts = cleanedResult.Select(p => p[0]);
            return firsts.FirstOrDefault();
        }

        internal static async Task<bool> RemoveConfigStoreSettingsAsync(IConfigStore configStore, string evvitorTenantId)
        {
            if (string.IsNullOrWhiteSpace(evvitorTenantId))
            {
                return false;
            }

            // Removes the same five keys, in the same order, that UpdateConfigStoreSettingsAsync
            // writes. It returns false at the first failed removal and leaves the later keys in
            // place.
            var result = await configStore.RemoveAsync(evvitorTenantId + "." + EvrolixConfigurationKeys.ID);

            if (!result)
            {
                return false;
            }

            result = await configStore.RemoveAsync(evvitorTenantId + "." + EvrolixConfigurationKeys.EVVITOR_TENANT_ID);

            if (!result)
            {
                return false;
            }

            result = await configStore.RemoveAsync(evvitorTenantId + ".9741E0CF4CD6480F9D3B2D72D95F5FB2_EVROLIX_LICENSEKEY");

            if (!result)
            {
                return false;
            }

            result = await configStore.RemoveAsync(evvitorTenantId + "." + EvrolixConfigurationKeys.EVROLIX_URL);

            if (!result)
            {
                return false;
            }

            result = await configStore.RemoveAsync(evvitorTenantId + "." + EvrolixConfigurationKeys.SEARCH_FILTER_ATTRIBUTE_TYPES);

            if (!result)
            {
                return false;
            }

            return true;
        }
    }
}
