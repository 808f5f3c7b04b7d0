/*
 * Stores string key/value pairs in a SQL Server table whose name is given at construction, opening
 * a fresh connection for every operation. The constructor rejects null arguments and then
 * synchronously creates the table if it is missing, so building a store already needs a reachable
 * database. The public methods turn any database exception into false or null, which looks the
 * same as a missing key or an unchanged row. AddOrUpdateAsync writes by trying an UPDATE first and
 * an INSERT only when that changed nothing.
 */
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;

namespace Evvitor.Service.Core.ConfigStore.SqlServer
{
    public class SqlServerConfigStore : IConfigStore
    {
        private readonly string _connectionString;
        private readonly string _tableName;

        public SqlServerConfigStore(string connectionString, string tableName)
        {
            _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            _tableName = tableName ?? throw new ArgumentNullException(nameof(tableName));

            // Blocking check-and-create; any failure leaves the constructor as
            // InvalidOperationException.
            CreateTableIfNotExists(tableName);
        }

        public async Task<bool> AddOrUpdateAsync(string key, string value)
        {
            // If key "a" already has a row, the update changes it and returns true with no insert.
            // If "a" is absent, or the update failed, it affects 0 rows and the insert decides the
            // result.
            bool result = await TryUpdate(key, value).ConfigureAwait(false);

            if (!result)
            {
                result = await TryInsert(key, value).ConfigureAwait(false);
            }

            return result;
        }

        public async Task<bool> ExistsAsync(string key)
        {
            // The table name goes into the SQL text inside brackets, while the key travels as the
            // @Key parameter.
            string query = $"SELECT * FROM dbo.[{_tableName}] WHERE [Key] = @Key";

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                try
                {
                    var entity = await connection.QueryFirstOrDefaultAsync<ConfigEntity>(query, new { Key = key }).ConfigureAwait(false);
                    return entity != null;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public async Task<IEnumerable<string>> FindByValueAsync(string value)
        {
            string query = $"SELECT [Key] FROM dbo.[{_tableName}] WHERE [Value] = @Value";

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                try
                {
                    // Dapper buffers results by default, so the keys are read before the
                    // connection is disposed. No match gives an empty sequence, while a query
                    // error gives null.
                    return await connection.QueryAsync<string>(query, new { Value = value }).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public async Task<string> GetAsync(string key)
        {
            string query = $"SELECT * FROM dbo.[{_tableName}] WHERE [Key] = @Key";

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                try
                {
                    var entity = await connection.QueryFirstOrDefaultAsync<ConfigEntity>(query, new { Key = key }).ConfigureAwait(false);

                    // Null both when no row matches and when the stored Value itself is null.
                    return entity?.Value;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public async Task<bool> RemoveAsync(string key)
        {
            string query = $"DELETE FROM dbo.[{_tableName}] WHERE [Key] = @Key";


            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                try
                {
                    var affectedRows = await connection.ExecuteAsync(query, new { Key = key }).ConfigureAwait(false);
                    
                    // Every row with this key is deleted; true if at least one was.
                    return affectedRows > 0;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        private void CreateTableIfNotExists(string tableName)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                try
                {
                    // Matches on table_name alone, so a table of this name in any schema counts as
                    // existing and nothing is created.
                    int tableExists = connection.ExecuteScalar<int>(@"SELECT CASE WHEN EXISTS((SELECT * FROM information_schema.tables WHERE table_name = @TableName)) THEN 1 ELSE 0 END", new { TableName = tableName });

                    if (tableExists == 0)
                    {
                        // Both columns are nullable nvarchar, with no primary key or unique
                        // constraint on Key.
                        connection.Execute($@"CREATE TABLE dbo.[{tableName}] ([Key] nvarchar(1024), [Value] nvarchar(max));");
                    }
                }
                catch (Exception ex)
                {
                    // Wraps errors from both the existence check and the CREATE.
                    throw new InvalidOperationException($"The table {tableName} could not be created!", ex);
                }
            }
        }

        private async Task<bool> TryInsert(string key, string value)
        {
            string query = $"INSERT INTO dbo.[{_tableName}] ([Key], [Value]) VALUES (@Key, @Value);";

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                try
                {
                    // True once the row is written; any error, such as an oversized key, returns
                    // false instead of throwing.
                    var affectedRows = await connection.ExecuteAsync(query, new { Key = key, Value = value }).ConfigureAwait(false);

                    return affectedRows > 0;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        private async Task<bool> TryUpdate(string key, string value)
        {
            string query = $"UPDATE dbo.[{_tableName}] SET [Value] = @Value WHERE [Key] = @Key";

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                try
                {
                    // Changes every row carrying this key; 0 affected rows means the key is
                    // absent, which sends AddOrUpdateAsync on to insert.
                    var affectedRows = await connection.ExecuteAsync(query, new { Key = key, Value = value }).ConfigureAwait(false);

                    return affectedRows > 0;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
