// Stand-in for Microsoft SQL Server (cannot be had here): speaks the TDS subset that System.Data.SqlClient uses and keeps the data in SQLite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace SqlServerStandIn
{
    // Reads sqlserver.json beside the executable (--port N and --database PATH override it) and serves until killed.
    public static class Program
    {
        public static void Main(string[] args)
        {
            using JsonDocument settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sqlserver.json")));
            JsonElement root = settings.RootElement;
            int port = root.GetProperty("Port").GetInt32();
            string database = Path.Combine(AppContext.BaseDirectory, root.GetProperty("Database").GetString());
            var logins = new Dictionary<string, string>();
            foreach (JsonProperty login in root.GetProperty("Logins").EnumerateObject())
            {
                logins[login.Name] = login.Value.GetString();
            }
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                port = args[i] == "--port" ? int.Parse(args[i + 1]) : port;
                database = args[i] == "--database" ? Path.GetFullPath(args[i + 1]) : database;
            }
            using var server = new TdsServer(port, database, logins);
            server.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
