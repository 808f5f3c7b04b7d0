using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evvitor.Service.Core.ConfigStore
{
    /// <summary>
    /// A store of string values by key, where the services keep their tenants' settings.
    /// </summary>
    public interface IConfigStore
    {
        Task<bool> AddOrUpdateAsync(string key, string value);

        Task<bool> ExistsAsync(string key);

        Task<IEnumerable<string>> FindByValueAsync(string value);

        Task<string> GetAsync(string key);

        Task<bool> RemoveAsync(string key);
    }
}
