/*
 * Two SQL Server connection strings bound from the ConnectionStrings configuration section.
 */
namespace Evvitor.Service.UniqueIdService.Config {
    public class ConnectionStrings {
        public string ServiceConnection { get; set; }
        public string AdminConnection { get; set; }
    }
}
