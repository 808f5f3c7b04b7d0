/*
 * Runs a one-off console command that loads configuration from appsettings.json plus an optional
 * environment-named file, sets up Serilog from it, builds the service's web host, then parses the
 * fullfetch verb and blocks while the host's crawler service bulk-crawls the given tenant.
 */
using CommandLine;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Serilog;
using Evvitor.Service.Evrolix;
using Evvitor.Service.Evrolix.Crawler;
using System;
using System.IO;

namespace Evvitor.Service.Evrolix.Console
{
    static class Program
    {
        [Verb("fullfetch", HelpText = "Full-fetch Evvitor database to Evrolix.")]
        public class Options
        {
            [Option('t', "tenantId", Required = true, HelpText = "The tenant's storage identifier from database.")]
            public string TenantId { get; set; }
        }

        private static int FullFetch(Options options, IWebHost host)
        {
            CrawlersService crawlerService = (CrawlersService)host.Services.GetService(typeof(CrawlersService));
            // A tenant id that is not a GUID, or is Guid.Empty, skips the crawl without logging,
            // and the method still returns 1.
            if (Guid.TryParse(options.TenantId, out Guid tenantId) && !tenantId.Equals(Guid.Empty))
            {
                // Wait blocks Main until the crawl task ends, so a crawl failure surfaces as an
                // exception caught in Main.
                crawlerService.TryStartBulkCrawlAsync(tenantId).Wait();
            }

            return 1;
        }

        static int Main(string[] args)
        {
            int returnCode = 0;

            IConfigurationRoot configuration = new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
                .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")}.json", optional: true)
                .Build();

            Log.Logger = new LoggerConfiguration()
                .ReadFrom.Configuration(configuration)
                .CreateLogger();

            try
            {                
                Log.Information("Application starts");

                IWebHost host = Evvitor.Service.Evrolix.Program.CreateWebHostBuilder(args).Build();

                // MapResult gives FullFetch's code for a parsed fullfetch verb and 1 for parse
                // errors or help output.
                returnCode = Parser.Default.ParseArguments<Options>(args).MapResult(
                        (Options options) => FullFetch(options, host),
                        _ => 1);
            }
            catch (Exception exception)
            {
                Log.Fatal(exception, "Fatal error occurred, bailing out!");
                // 20 sets an unhandled failure apart from the 1 returned by both command paths.
                returnCode = 20;
            }
            finally
            {
                Log.Information("Application exits");
                // Flushes buffered events, including the fatal entry, before the process exits.
                Log.CloseAndFlush();
            }            

            return returnCode;
        }
    }
}
