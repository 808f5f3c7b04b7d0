/*
 * Stores subscribers and per-prefix counters in SQL Server under the symbioid schema. Each
 * instance first ensures that the schema and the _Subscribers table exist. GetId keeps one
 * identity table per subscriber and prefix and records each requestId once, so repeating a request
 * returns the same number. Subscriber changes run on a connection opened with caller-supplied
 * credentials, while lookups and ID issuing use the service connection. Every call opens and
 * disposes its own connection through CreateConnection.
 */
using Microsoft.Extensions.Options;
using Evvitor.Service.UniqueIdService.Config;
using Evvitor.Service.UniqueIdService.ProviderContracts;
using System;
using System.Data.SqlClient;

namespace Evvitor.Service.UniqueIdService.ProviderImplementations {
    class UniqueIdProvider : IUniqueIdProvider {
        // The check-then-create and check-then-insert batches run one at a time in this service.
        private static readonly object _sync = new object();
        private readonly IOptions<ConnectionStrings> _conStrings;

        public UniqueIdProvider(IOptions<ConnectionStrings> conStrings) {
            // CreateConnection reads the options, so this field must be set before the setup batch
            // below runs.
            _conStrings = conStrings;

            using SqlCommand cmd = new SqlCommand(
                @"
                if not exists (select name from sys.schemas where name = 'symbioid')
                    exec ('create schema [symbioid] authorization [dbo]')
                if not exists (select t.name from sys.tables t inner join sys.schemas s on (t.schema_id = s.schema_id and t.name = '_Subscribers' and s.name = 'symbioid'))
                    create table symbioid._Subscribers (
                        Subscriber		uniqueidentifier	NOT NULL,
                        Token			nvarchar(max)		NOT NULL
                    )
                "
            );

            // This runs on every construction, which with the transient registration means once
            // per controller instance. The if-not-exists guards let repeated runs leave existing
            // objects alone.
            lock (_sync)
                ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// The duplicate check covers both columns, so neither a subscriber id nor a token can be
        /// inserted twice. The raised error 61001 is turned into false.
        /// </summary>
        public bool AddSubscriber(Guid subscriber, string token, string username, string password) {
            using SqlCommand cmd = new SqlCommand(
                @"
                if exists (select Subscriber from symbioid._Subscribers where Subscriber = @subscriber or Token = @token)
                    throw 61001, 'The subscriber or token already exists in database', 1;

                insert into symbioid._Subscribers(Subscriber, Token) values (@subscriber, @token)"
            );
            cmd.Parameters.AddWithValue("@token", token);
            cmd.Parameters.AddWithValue("@subscriber", subscriber);
            try {
                ExecuteNonQuery(cmd, username, password);
                return true;
            }
            catch (SqlException exc) {
                // Error 61001 comes from the batch above, and error 18456 is also reported as
                // false. Every other SQL failure propagates to the caller.
                if (exc.Number == 61001 || exc.Number == 18456)
                    return false;
                throw;
            }
        }

        /// <summary>
        /// Returns a result whose UniqueId is null when no ID was read back.
        /// </summary>
        public IUniqueIdResult GetId(Guid subscriber, string format, Guid requestId) {
            int id = 0;
            // Example: subscriber 6f9619ff-8b86-d011-b42d-00c04fc964ff with prefix INV-{0:D5}
            // gives the table 6f9619ff-8b86-d011-b42d-00c04fc964ff__INV-{0:D5}, which holds one
            // counter per subscriber and prefix.
            string tableName = $"{subscriber}__{format}";
            // Doubling each ] keeps the name inside the bracketed identifier. The raw name goes in
            // as @format for the sys.tables lookup.
            string quotedName = tableName.Replace("]", "]]");
            // The batch creates the table on first use, inserts the requestId only if it is
            // unseen, and then selects its ID. A retried requestId therefore returns its original
            // number, while a new one gets the next identity value, starting at 1.
            using (SqlCommand cmd = new SqlCommand(
                $@"
                if not exists (select name from sys.tables where name = @format)
                begin
                    create table symbioid.[{quotedName}] (
                        ID			int					identity(1,1),
                        RequestID	uniqueidentifier	not null
                    )
                end
                if not exists (select ID from symbioid.[{quotedName}] where RequestID = @requestId)
                begin
                    insert into symbioid.[{quotedName}] (RequestID) values (@requestId)
                end
                select ID from symbioid.[{quotedName}] where RequestID = @requestId
                ")) {
                cmd.Parameters.AddWithValue("@format", tableName);
                cmd.Parameters.AddWithValue("@requestId", requestId);
                // The lock stops two calls in this process from both creating the same table, or
                // both inserting the same requestId, between the check and the write.
                lock (_sync)
                    id = ExecuteScalar<int>(cmd);
            }
            // format id into the prefix's {0}, or concatenate id with a prefix that has none, and return
            string uniqueId = null;
            // Identity values start at 1, so 0 means ExecuteScalar read back nothing of type int.
            if (id != 0) {
                try {
                    // Example: id 42 with INV-{0:D5} gives INV-00042, and with ORD- it gives
                    // ORD-42.
                    uniqueId = format.Contains("{0") ? string.Format(format, id) : format + id;
                }
                catch (FormatException) {
                    // A prefix that contains {0 but is not a valid format string, such as A{0,
                    // falls back to plain concatenation and gives A{042.
                    uniqueId = format + id;
                }
            }
            return new UniqueIdResult(format, requestId, uniqueId);
        }

        /// <summary>
        /// Error 61002 signals an unknown subscriber and, like error 18456, becomes false.
        /// </summary>
        public bool RemoveSubscriber(Guid subscriber, string username, string password) {
            using SqlCommand cmd = new SqlCommand(
                @"
                if not exists (select Subscriber from symbioid._Subscribers where Subscriber = @subscriber)
                    throw 61002, 'The subscriber does not exist in database', 1;

                delete from symbioid._Subscribers where Subscriber = @subscriber"
            );
            cmd.Parameters.AddWithValue("@subscriber", subscriber);
            try {
                ExecuteNonQuery(cmd, username, password);
                return true;
            }
            catch (SqlException exc) {
                if (exc.Number == 61002 || exc.Number == 18456)
                    return false;
                throw;
            }
        }

        /// <summary>
        /// Uses the service connection. A token with no row reads as Guid.Empty and returns false.
        /// </summary>
        public bool TryGetSubscriber(string token, out Guid subscriber) {
            using SqlCommand cmd = new SqlCommand(
                "select Subscriber from symbioid._Subscribers where Token = @token"
            );
            cmd.Parameters.AddWithValue("@token", token);
            // ExecuteScalar reads the first column of the first row. The add and update batches
            // refuse a token that is already stored.
            subscriber = ExecuteScalar<Guid>(cmd);
            return subscriber != Guid.Empty;
        }

        /// <summary>
        /// The checks run in order: an unknown subscriber raises 61002 before a taken token raises
        /// 61003, and both, like error 18456, become false. A token already held, even by the same
        /// subscriber, is refused.
        /// </summary>
        public bool UpdateToken(Guid subscriber, string token, string username, string password) {
            using SqlCommand cmd = new SqlCommand(
                @"
                if not exists (select Subscriber from symbioid._Subscribers where Subscriber = @subscriber)
                    throw 61002, 'The subscriber does not exist in database', 1;
                if exists (select Subscriber from symbioid._Subscribers where Token = @token)
                    throw 61003, 'The new token already exists in database', 1;

                update symbioid._Subscribers set Token = @token where Subscriber = @subscriber"
            );
            cmd.Parameters.AddWithValue("@token", token);
            cmd.Parameters.AddWithValue("@subscriber", subscriber);
            try {
                ExecuteNonQuery(cmd, username, password);
                return true;
            }
            catch (SqlException exc) {
                if (exc.Number == 61002 || exc.Number == 61003 || exc.Number == 18456)
                    return false;
                throw;
            }
        }

        /// <summary>
        /// Opens a connection and attaches it to the command. The caller owns the returned
        /// connection and must dispose it.
        /// </summary>
        SqlConnection CreateConnection(SqlCommand command, string username = null, string password = null) {
            // Admin mode needs both username and password. If either is null, the service
            // connection is used.
            bool useAdmin = !(username == null || password == null);
            // MARS and the application name are set on whichever base string is chosen.
            var builder = new SqlConnectionStringBuilder(useAdmin ? _conStrings.Value.AdminConnection : _conStrings.Value.ServiceConnection) {
                MultipleActiveResultSets = true,
                ApplicationName = "EvvitorUniqueId"
            };
            // The caller's credentials replace any login stored in the admin connection string.
            if (useAdmin) {
                builder.UserID = username;
                builder.Password = password;
            }
            SqlConnection cn = new SqlConnection(builder.ConnectionString);
            cn.Open();
            command.Connection = cn;
            return cn;
        }

        /// <summary>
        /// The connection is disposed when the method returns, after the command has run.
        /// </summary>
        void ExecuteNonQuery(SqlCommand command, string username = null, string password = null) {
            using var cn = CreateConnection(command, username, password);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// A null, DBNull or value of another type yields defaultValue, and no conversion is
        /// attempted. Positional arguments after the command fill defaultValue before the
        /// credentials.
        /// </summary>
        T ExecuteScalar<T>(SqlCommand command, T defaultValue = default, string username = null, string password = null) {
            T result = defaultValue;
            using var cn = CreateConnection(command, username, password);
            object value = command.ExecuteScalar();
            if (value is T rs)
                result = rs;
            return result;
        }
    }

    /// <summary>
    /// Immutable value returned from GetId. Its fields are set only by the constructor.
    /// </summary>
    public class UniqueIdResult : IUniqueIdResult {
        readonly string _format;
        readonly Guid _requestId;
        readonly string _uniqueId;

        public string Format => _format;
        public Guid RequestId => _requestId;
        public string UniqueId => _uniqueId;

        public UniqueIdResult(string format, Guid requestId, string uniqueId) {
            _format = format;
            _requestId = requestId;
            _uniqueId = uniqueId;
        }
    }
}
