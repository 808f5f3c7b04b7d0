/*
 * Checks the SQL Server config store against a freshly named table. A second AddOrUpdate on the
 * same key replaces its value, and a second store on that table sees the writes. FindByValue
 * returns every key holding a value and nothing for a value no longer held. A remove succeeds
 * once; afterwards the key no longer exists and reads back as null.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Evvitor.Service.Core.ConfigStore.SqlServer;
using Xunit;

namespace Evvitor.Service.Tests
{
    [Collection("stand-ins")]
    public class ConfigStoreTests
    {
        private static readonly string Connection = StandIns.Settings("Evvitor.Service.UniqueIdService").GetConnectionString("ServiceConnection");

        [Fact]
        public void AddOrUpdateUpdatesElseInsertsAndRemovingAMissingKeyFails()
        {
            // A new GUID per run keeps this table apart from the data of other runs.
            var table = $"tests-{Guid.NewGuid():N}";
            var store = new SqlServerConfigStore(Connection, table);

            Assert.True(store.AddOrUpdateAsync("a", "1").Result);
            Assert.True(store.AddOrUpdateAsync("a", "2").Result);
            Assert.True(store.AddOrUpdateAsync("b", "2").Result);
            var sameTable = new SqlServerConfigStore(Connection, table);
            Assert.Equal("2", sameTable.GetAsync("a").Result);
            Assert.Equal(new[] { "a", "b" }, sameTable.FindByValueAsync("2").Result.OrderBy(x => x));
            Assert.Empty(sameTable.FindByValueAsync("1").Result);

            Assert.True(store.ExistsAsync("a").Result);
            Assert.True(store.RemoveAsync("a").Result);
            Assert.False(store.RemoveAsync("a").Result);
            Assert.False(store.ExistsAsync("a").Result);
            Assert.Null(store.GetAsync("a").Result);
        }
    }
}
