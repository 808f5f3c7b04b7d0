/*
 * Row shape for one stored pair, with Key marked as Dapper.Contrib's key property.
 */
using Dapper.Contrib.Extensions;

namespace Evvitor.Service.Core.ConfigStore.SqlServer
{
    public class ConfigEntity
    {
        [Key]
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
