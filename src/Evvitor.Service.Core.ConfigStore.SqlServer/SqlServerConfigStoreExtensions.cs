/*
 * Adds UseSqlServerStorage to IGlobalConfiguration, returning a small wrapper whose only member is
 * a ready SqlServerConfigStore built from the given connection string and table name.
 */
namespace Evvitor.Service.Core.ConfigStore.SqlServer
{
    public static class SqlServerConfigStoreExtensions
    {
        private class SqlServerConfigStoreConfiguration : IGlobalConfiguration<SqlServerConfigStore>
        {
            public SqlServerConfigStoreConfiguration(string connectionString, string tableName)
            {
                // Building the store here runs the table check inside UseSqlServerStorage, so its
                // InvalidOperationException comes from that call.
                ConfigStore = new SqlServerConfigStore(connectionString, tableName);
            }

            public SqlServerConfigStore ConfigStore { get; }
        }

        public static IGlobalConfiguration<IConfigStore> UseSqlServerStorage(this IGlobalConfiguration configuration, string connectionString, string tableName) => new SqlServerConfigStoreConfiguration(connectionString, tableName);
    }
}
