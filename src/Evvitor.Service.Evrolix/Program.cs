/*
 * Builds configuration from appsettings.json (required and reloaded on change), an optional
 * environment-specific file and environment variables, with later sources overriding earlier ones.
 * That configuration drives Serilog before the web host runs with Startup. Any exception from
 * building or running the host is logged as fatal and not rethrown, and the log is always flushed
 * on exit.
 */
using System;
using System.IO;

using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

using Serilog;

namespace Evvitor.Service.Evrolix
{
	public static class Program
	{
		public static IWebHostBuilder CreateWebHostBuilder(string[] args)
		{
			return WebHost.CreateDefaultBuilder(args).UseStartup<Startup>();
		}

		public static void Main(string[] args)
		{
			var configuration = new ConfigurationBuilder()
				.SetBasePath(Directory.GetCurrentDirectory())
				.AddJsonFile("appsettings.json", false, true)
				.AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")}.json", true)
				.AddEnvironmentVariables()
				.Build();

			Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(configuration).CreateLogger();
			try
			{
				Log.Information("Application starts");
				CreateWebHostBuilder(args).Build().Run();
			}
			catch (Exception ex)
			{
				Log.Fatal(ex, "Fatal error occurred, bailing out!");
			}
			finally
			{
				Log.Information("Application exits");
				Log.CloseAndFlush();
			}
		}
	}
}
