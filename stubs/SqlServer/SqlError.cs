// Stand-in for Microsoft SQL Server (cannot be had here): speaks the TDS subset that System.Data.SqlClient uses and keeps the data in SQLite.
using System;

namespace SqlServerStandIn
{
    // An error to be sent to the client as an ERROR token.
    internal sealed class SqlError : Exception
    {
        public SqlError(int number, int state, int errorClass, string message)
            : base(message)
        {
            Number = number;
            State = state;
            Class = errorClass;
        }

        public int Number { get; }

        public int State { get; }

        public int Class { get; }
    }
}
