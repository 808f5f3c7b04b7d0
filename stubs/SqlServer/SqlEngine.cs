// Stand-in for Microsoft SQL Server (cannot be had here): speaks the TDS subset that System.Data.SqlClient uses and keeps the data in SQLite.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    // Runs T-SQL batches against one SQLite file, one batch at a time. IF [NOT] EXISTS, BEGIN/END,
    // THROW, EXEC ('...') and CREATE SCHEMA are interpreted here; other statements are translated
    // and run by SQLite. sys.schemas is a table, sys.tables and information_schema.tables are views.
    internal sealed class SqlEngine : IDisposable
    {
        /// <summary>
        /// Only dbo is seeded, and sys.tables has just name and schema_id, whereas SQL Server's
        /// catalog views carry more built-in schemas and many more columns.
        /// </summary>
        private const string Setup = @"
            CREATE TABLE IF NOT EXISTS ""sys.schemas"" (schema_id INTEGER PRIMARY KEY, name nvarchar COLLATE NOCASE NOT NULL UNIQUE);
            INSERT OR IGNORE INTO ""sys.schemas"" (schema_id, name) VALUES (1, 'dbo');
            CREATE VIEW IF NOT EXISTS ""sys.tables"" AS
                SELECT substr(m.name, length(s.name) + 2) COLLATE NOCASE AS name, s.schema_id AS schema_id
                FROM sqlite_master m JOIN ""sys.schemas"" s ON substr(m.name, 1, length(s.name) + 1) COLLATE NOCASE = s.name || '.'
                WHERE m.type = 'table';
            CREATE VIEW IF NOT EXISTS ""information_schema.tables"" AS
                SELECT s.name AS TABLE_SCHEMA, t.name AS TABLE_NAME, 'BASE TABLE' AS TABLE_TYPE
                FROM ""sys.tables"" t JOIN ""sys.schemas"" s ON s.schema_id = t.schema_id;";

        private static readonly HashSet<string> StatementStarts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "if", "begin", "end", "select", "insert", "update", "delete", "create", "exec", "execute", "throw"
        };

        private readonly object _gate = new object();
        private readonly SqliteConnection _db;
        private IDictionary<string, object> _parameters = new Dictionary<string, object>();
        private List<SqlResult> _results;

        public SqlEngine(string databasePath)
        {
            _db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = databasePath, Pooling = false }.ToString());
            _db.Open();
            using SqliteCommand cmd = NewCommand(Setup);
            cmd.ExecuteNonQuery();
        }

        // Runs a batch, adding one result per statement run. A failing statement throws SqlError and
        // the rest of the batch is not run.
        public void Execute(string sql, IDictionary<string, object> parameters, List<SqlResult> results)
        {
            // Batches from all connections run one at a time under this lock, whereas SQL Server
            // runs sessions concurrently.
            lock (_gate)
            {
                _parameters = parameters;
                _results = results;
                RunBatch(sql);
            }
        }

        public void Dispose()
        {
            lock (_gate)
            {
                _db.Dispose();
            }
        }

        private void RunBatch(string sql)
        {
            List<string> t = SqlTranslator.Tokenize(sql);
            for (int i = 0; i < t.Count;)
            {
                RunStatement(t, ref i, true);
            }
        }

        // Reads the statement at i and runs it when run is true (else only steps over it).
        private void RunStatement(List<string> t, ref int i, bool run)
        {
            if (t[i] == ";")
            {
                i++;
            }
            else if (t[i].Is("if"))
            {
                int open = t[i + 1].Is("not") ? i + 3 : i + 2;
                // Only IF [NOT] EXISTS (...) is understood here; any other IF condition gives
                // error 102, whereas SQL Server accepts any boolean condition.
                if (!t[open - 1].Is("exists") || t[open] != "(")
                {
                    throw new SqlError(102, 1, 15, "Incorrect syntax near '" + t[open - 1] + "'.");
                }
                int close = SqlTranslator.MatchParen(t, open);
                bool condition = run && Exists(t.GetRange(open + 1, close - open - 1)) != t[i + 1].Is("not");
                i = close + 1;
                RunStatement(t, ref i, condition);
            }
            else if (t[i].Is("begin"))
            {
                for (i++; !t[i].Is("end");)
                {
                    RunStatement(t, ref i, run);
                }
                i++;
            }
            else if (t[i].Is("throw") && i + 5 < t.Count && SqlTranslator.IsString(t[i + 3]))
            {
                var error = new SqlError(int.Parse(t[i + 1]), int.Parse(t[i + 5]), 16, SqlTranslator.Unquote(t[i + 3]));
                i += 6;
                if (run)
                {
                    throw error;
                }
            }
            else if ((t[i].Is("exec") || t[i].Is("execute")) && t[i + 1] == "(" && SqlTranslator.IsString(t[i + 2]))
            {
                // Only a single quoted literal is run here as a nested batch; EXEC of a procedure
                // name or of a variable is not taken by this branch, unlike SQL Server.
                string inner = SqlTranslator.Unquote(t[i + 2]);
                i = SqlTranslator.MatchParen(t, i + 1) + 1;
                if (run)
                {
                    RunBatch(inner);
                }
            }
            else
            {
                int end = StatementEnd(t, i);
                List<string> statement = t.GetRange(i, end - i);
                i = end;
                if (run)
                {
                    RunSimple(statement);
                }
            }
        }

        // A statement ends at ';' or where the next one starts, outside parentheses and CASE ... END.
        private static int StatementEnd(List<string> t, int start)
        {
            for (int j = start, depth = 0, caseDepth = 0; j < t.Count; j++)
            {
                depth += t[j] == "(" ? 1 : t[j] == ")" ? -1 : 0;
                if (depth == 0 && t[j].Is("case"))
                {
                    caseDepth++;
                }
                else if (depth == 0 && t[j].Is("end") && caseDepth > 0)
                {
                    caseDepth--;
                }
                else if (depth == 0 && (t[j] == ";" || (j > start && caseDepth == 0 && StatementStarts.Contains(t[j]))))
                {
                    return j;
                }
            }
            return t.Count;
        }

        private bool Exists(List<string> query)
        {
            using SqliteCommand cmd = NewCommand("SELECT EXISTS (" + SqlTranslator.Translate(query, Schemas()) + ")");
            return Convert.ToInt64(Run(cmd.ExecuteScalar)) != 0;
        }

        private void RunSimple(List<string> statement)
        {
            if (statement.Count >= 3 && statement[0].Is("create") && statement[1].Is("schema"))
            {
                string name = SqlTranslator.Unquote(statement[2]);
                if (Schemas().Contains(name))
                {
                    throw new SqlError(2714, 6, 16, "There is already an object named '" + name + "' in the database.");
                }
                using SqliteCommand insert = NewCommand("INSERT INTO \"sys.schemas\" (name) VALUES ('" + name.Replace("'", "''") + "')");
                insert.ExecuteNonQuery();
                _results.Add(new SqlResult(0, -1));
                return;
            }

            using SqliteCommand cmd = NewCommand(SqlTranslator.Translate(statement, Schemas()));
            using SqliteDataReader reader = Run(cmd.ExecuteReader);
            if (reader.FieldCount == 0)
            {
                string verb = statement[0].ToLowerInvariant();
                byte command = verb == "insert" ? SqlResult.Insert : verb == "update" ? SqlResult.Update : verb == "delete" ? SqlResult.Delete : (byte)0;
                _results.Add(new SqlResult(command, command == 0 ? -1 : reader.RecordsAffected));
                return;
            }
            var names = new string[reader.FieldCount];
            var types = new string[reader.FieldCount];
            for (int c = 0; c < names.Length; c++)
            {
                // The declared type, or for an expression the storage class of its first value.
                string declared = reader.GetDataTypeName(c).ToLowerInvariant();
                names[c] = reader.GetName(c);
                // Every other declared type, such as datetime, decimal or float, is reported as
                // nvarchar, and smallint or tinyint as int, whereas SQL Server reports the
                // column's real type.
                types[c] = declared.Contains("uniqueidentifier") ? "uniqueidentifier" : declared == "bit" ? "bit"
                    : declared.Contains("bigint") ? "bigint" : declared.Contains("int") ? "int" : "nvarchar";
            }
            var rows = new List<object[]>();
            while (Run(reader.Read))
            {
                var row = new object[names.Length];
                for (int c = 0; c < row.Length; c++)
                {
                    row[c] = reader.IsDBNull(c) ? null : reader.GetValue(c);
                }
                rows.Add(row);
            }
            _results.Add(new SqlResult(names, types, rows));
        }

        private HashSet<string> Schemas()
        {
            var schemas = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "sys", "information_schema" };
            using SqliteCommand cmd = NewCommand("SELECT name FROM \"sys.schemas\"");
            using SqliteDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                schemas.Add(reader.GetString(0));
            }
            return schemas;
        }

        // A command with the parameters bound: GUIDs as lowercase "D" text (as they are stored), bits as 0/1.
        private SqliteCommand NewCommand(string sql)
        {
            SqliteCommand cmd = _db.CreateCommand();
            cmd.CommandText = sql;
            foreach (KeyValuePair<string, object> pair in _parameters)
            {
                object value = pair.Value is Guid guid ? guid.ToString("D") : pair.Value is bool flag ? (flag ? 1 : 0) : pair.Value;
                cmd.Parameters.AddWithValue(pair.Key, value ?? DBNull.Value);
            }
            return cmd;
        }

        // Runs a SQLite call, turning its errors into SQL Server errors.
        private static T Run<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (SqliteException e)
            {
                Match missing = Regex.Match(e.Message, "no such table: ([^']*)");
                // Any SQLite error other than these becomes number 50000 with SQLite's own
                // message, whereas SQL Server reports its own error number and wording.
                int number = missing.Success ? 208 : e.Message.Contains("already exists") ? 2714 : e.Message.Contains("syntax error") ? 102 : 50000;
                throw new SqlError(number, 1, 16, missing.Success ? "Invalid object name '" + missing.Groups[1].Value + "'." : e.Message);
            }
        }
    }
}
