/*
 * Starts the web service with Serilog logging. Main first builds a configuration from
 * appsettings.json, an optional environment-specific file and environment variables. It uses that
 * configuration only to set up the global logger, then runs the host that CreateWebHostBuilder
 * builds with Startup.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Serilog;
using System;
using System.IO;

namespace Evvitor.Service.SearchProxy.Evrolix
{
    public static class Program
    {
        ///<inheritdoc cref="WebHost.CreateDefaultBuilder" />
        public static IWebHostBuilder CreateWebHostBuilder(string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                .UseStartup<Startup>();

        ///<summary>
        /// Application entry
        ///</summary>
        ///<param name="args"></param>
        public static void Main(string[] args)
        {
            var configuration = new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
                .AddJsonFile("appsettings." + Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") + ".json", optional: true)
                .AddEnvironmentVariables()
                .Build();
            // The logger is set before the host is built, so failures during host startup can
            // still be logged.
            Serilog.Log.Logger = new Serilog.LoggerConfiguration()
                .ReadFrom.Configuration(configuration)
                .CreateLogger();
            try
            {
                Serilog.Log.Information("Application starts");
                CreateWebHostBuilder(args).Build().Run();
            }
            catch (Exception exc)
            {
                // Errors thrown while building or running the host are logged here instead of
                // propagating out of Main.
                Serilog.Log.Fatal(exc, "Fatal error occurred, bailing out!");
            }
            finally
            {
                Serilog.Log.Information("Application exits");
                // Flushes buffered log events before exit, on both normal and failed runs.
                Serilog.Log.CloseAndFlush();
            }
        }
    }
}
