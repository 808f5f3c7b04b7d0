/*
 * Configures the web service. ConfigureServices registers a SQL Server config store, client
 * certificate provider options and the crawler service, which builds an EvrolixIndexer from
 * EvrolixSettings through EvrolixIndexer.Factory. It also registers MVC with classic routing and
 * the connector with five event handlers. Configure builds the request pipeline, and the
 * host-supplied configuration is kept for use in both.
 */
using System.Net;
using System.Net.Security;

using HtmlAgilityPack;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

using Serilog;

using Evvitor.Service.Core.ConfigStore;
using Evvitor.Service.Core.ConfigStore.SqlServer;
using Evvitor.Service.Core.Connector;
using Evvitor.Service.Evrolix.Crawler;
using Evvitor.Service.Evrolix.EventHandlers;
using Evvitor.Service.EvrolixApi.Services;

namespace Evvitor.Service.Evrolix
{
	public class Startup
	{
		public Startup(IConfiguration configuration)
		{
			Configuration = configuration;
		}

		public IConfiguration Configuration { get; }

		// This method gets called by the runtime. Use this method to add services to the container.
		public void ConfigureServices(IServiceCollection services)
		{
			CheckForDisabledCertificateValidations();

			// A missing or blank key falls back to "evrolixindexer-settings", and surrounding
			// whitespace is trimmed.
			var tableName = Configuration.GetValue<string>("ConfigStoreTableName")?.Trim();
			if (string.IsNullOrWhiteSpace(tableName))
			{
				tableName = "evrolixindexer-settings";
			}

			var connectionString = Configuration.GetValue<string>("ConfigStoreConnection");

			// A registration failure is logged as fatal and rethrown, so building the host stops
			// and Program's catch logs it again.
			try
			{
				services.AddConfigStore(x => x.UseSqlServerStorage(connectionString, tableName));
			}
			catch (System.Exception ex)
			{
				Log.Fatal(ex, "Could not access ConfigStore. Is database already created? Please check connection-string.");
				throw;
			}

			services.Configure<IISServerOptions>(options =>
			{
				// Under IIS, synchronous reads and writes of request and response bodies are
				// otherwise rejected.
				options.AllowSynchronousIO = true;
			});

			services
				.AddOptions()
				.Configure<ClientCertificateProviderOptions>(Configuration.GetSection("ClientCertificateProvider"))
				.AddSingleton<IClientCertificateProvider, ConfigurableClientCertificateProvider>()
				.AddSingleton<IConfiguration>(Configuration)
				.AddCrawlersServiceSingleton<EvrolixSettings, EvrolixIndexer>(
					(x, p) => EvrolixIndexer.Factory(x, Configuration, p))
				.AddMvc(options =>
				{
					// UseMvc in Configure only works with endpoint routing switched off.
					options.EnableEndpointRouting = false;
				})
				.AddConnectorService<LinkedEventHandler, UnlinkedEventHandler, UpdatedEventHandler, TokenCreatedEventHandler, ElementEventHandler>();
		}

		// This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
		public static void Configure(IApplicationBuilder app, IWebHostEnvironment env)
		{
			// Development shows the exception page, and other environments send HSTS. Both then
			// redirect to HTTPS before MVC handles the request, so MVC must stay last.
			if (env.IsDevelopment())
			{
				app.UseDeveloperExceptionPage();
			}
			else
			{
				app.UseHsts();
			}

			app.UseHttpsRedirection();
			app.UseMvc();
		}

		private void CheckForDisabledCertificateValidations()
		{
			var disableCertificateValidation = Configuration.GetValue<bool>("DisableCertificateValidations");
			if (disableCertificateValidation)
			{
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
				ServicePointManager.ServerCertificateValidationCallback += (_, __, ___, ____) => true;
				Log.Warning("Accepting any certificates due to configuration setting");
			}
		}
	}
}
