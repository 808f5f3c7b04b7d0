// Stand-in for Microsoft SQL Server (cannot be had here): speaks the TDS subset that System.Data.SqlClient uses and keeps the data in SQLite.
using System.Collections.Generic;

namespace SqlServerStandIn
{
    // What one statement produced: a result set, or only a count of affected rows (-1 for none).
    // Command is the CurCmd of the DONE token; column types are int, bigint, uniqueidentifier, bit or nvarchar.
    internal sealed class SqlResult
    {
        public const byte Select = 0xC1, Insert = 0xC3, Delete = 0xC4, Update = 0xC5;

        public SqlResult(byte command, long count)
        {
            Command = command;
            Count = count;
        }

        public SqlResult(string[] columnNames, string[] columnTypes, List<object[]> rows)
            : this(Select, rows.Count)
        {
            ColumnNames = columnNames;
            ColumnTypes = columnTypes;
            Rows = rows;
        }

        public byte Command { get; }

        public long Count { get; }

        public string[] ColumnNames { get; }

        public string[] ColumnTypes { get; }

        public List<object[]> Rows { get; }
    }
}
