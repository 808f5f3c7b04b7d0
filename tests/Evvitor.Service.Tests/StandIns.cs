using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using SqlServerStandIn;
using Xunit;

namespace Evvitor.Service.Tests
{
    [CollectionDefinition("stand-ins")]
    public class StandInsCollection : ICollectionFixture<StandIns>
    {
    }

    /// <summary>
    /// Starts the SQL Server, Evvitor and Evrolix stand-ins once, on the ports the services'
    /// appsettings.json name, and hosts the services through their own Startup and settings.
    /// </summary>
    public sealed class StandIns : IDisposable
    {
        public const string EvrolixUrl = "http://127.0.0.1:5320/";
        public const string EvvitorUrl = "http://127.0.0.1:5310/";
        public const string EvvitorToken = "evvitor-standin-token";

        public static readonly string Root = FindRoot(AppContext.BaseDirectory);

        /// <summary>
        /// Each run uses its own database file in the temp folder, deleted on dispose.
        /// </summary>
        private readonly string _database = Path.Combine(Path.GetTempPath(), $"sqlserver-standin-{Guid.NewGuid():N}.db");
        private readonly WebApplication _evrolix;
        private readonly WebApplication _evvitor;
        private readonly TdsServer _sqlServer;

        public StandIns()
        {
            // Logins for the SQL server come from stubs/SqlServer/sqlserver.json.
            var logins = JObject.Parse(File.ReadAllText(Path.Combine(Root, "stubs", "SqlServer", "sqlserver.json")))["Logins"].ToObject<Dictionary<string, string>>();
            _sqlServer = new TdsServer(14330, _database, logins);
            _sqlServer.Start();
            _evrolix = EvrolixStandIn.Program.Build(new[] { "--port", "5320" });
            _evrolix.StartAsync().Wait();
            // The Evvitor server serves its data from stubs/Evvitor/data.
            _evvitor = EvvitorStandIn.Program.Build(new[] { "--port", "5310", "--data", Path.Combine(Root, "stubs", "Evvitor", "data") });
            _evvitor.StartAsync().Wait();
        }

        /// <summary>
        /// The appsettings.json of a part, as its program reads it.
        /// </summary>
        public static IConfiguration Settings(string part) =>
            new ConfigurationBuilder().AddJsonFile(Path.Combine(Root, "src", part, "appsettings.json")).Build();

        /// <summary>
        /// Builds an in-memory test server whose configuration is the part's appsettings.json and
        /// whose pipeline comes from TStartup.
        /// </summary>
        public static TestServer Host<TStartup>(string part) where TStartup : class =>
            new TestServer(new WebHostBuilder()
                .ConfigureAppConfiguration(x => x.AddConfiguration(Settings(part)))
                .UseStartup<TStartup>());

        /// <summary>
        /// Stops the two web servers before the SQL server, then removes the database file.
        /// </summary>
        public void Dispose()
        {
            _evvitor.StopAsync().Wait();
            _evrolix.StopAsync().Wait();
            _sqlServer.Dispose();
            File.Delete(_database);
        }

        /// <summary>
        /// Walks up from the test binaries until a folder holds Backend.slnx; if none does,
        /// GetDirectoryName yields null at the filesystem root and Path.Combine throws.
        /// </summary>
        private static string FindRoot(string folder) =>
            File.Exists(Path.Combine(folder, "Backend.slnx")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar)));
    }
}
