/*
 * Wires the service's dependencies and HTTP pipeline. ConfigureServices registers a SQL Server
 * config store, the client certificate provider and its options, MVC, and the connector service
 * with five event handlers. Three of those handlers take the config store in their constructors.
 * Configure then sets up error handling, HTTPS and MVC routing.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Builder.Extensions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Evvitor.Service.Core.ConfigStore;
using Evvitor.Service.Core.ConfigStore.SqlServer;
using Evvitor.Service.Core.Connector;
using Evvitor.Service.EvrolixApi.Services;
using Evvitor.Service.SearchProxy.Evrolix.EventHandlers;

namespace Evvitor.Service.SearchProxy.Evrolix
{
    ///<summary>
    ///Startup Settings of Rest Service
    ///</summary>
    public class Startup
    {
        ///<summary>
        /// Constructor
        ///</summary>
        ///<param name="configuration"></param>
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        ///<summary>
        ///Injector for configuration
        ///</summary>
        public IConfiguration Configuration { get; }

        ///<summary>
        /// Configures the Application
        ///</summary>
        ///<param name="app"></param>
        ///<param name="env"></param>
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // Detailed exception pages are shown only in Development; elsewhere HSTS headers are
            // sent instead.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                app.UseHsts();
            }

            // Redirection is registered before MVC, so plain HTTP requests are redirected before
            // they reach controllers.
            app.UseHttpsRedirection();
            app.UseMvc();
        }

        ///<summary>
        /// Configures the Services
        ///</summary>
        ///<param name="services"></param>
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddConfigStore(
                config =>
                    config.UseSqlServerStorage(
                        Configuration.GetValue<string>("ConfigStoreConnection"),
                        Configuration.GetValue<string>("ConfigStoreTableName")
                    )
            );

            services
                .Configure<IISServerOptions>(options =>
                {
                    // Lets request bodies be read synchronously when hosted in IIS.
                    options.AllowSynchronousIO = true;
                })
                .AddOptions()
                .Configure<ClientCertificateProviderOptions>(Configuration.GetSection("ClientCertificateProvider"));
            // Endpoint routing is turned off because Configure uses UseMvc, which ASP.NET Core
            // rejects while endpoint routing is enabled. Handlers are passed in the order linked,
            // unlinked, updated, token created, element.
            services
                .AddSingleton<IClientCertificateProvider, ConfigurableClientCertificateProvider>()
                .AddMvc(options => options.EnableEndpointRouting = false)
                .AddConnectorService<
                    LinkedEventHandler,
                    UnlinkedEventHandler,
                    UpdatedEventHandler,
                    TokenCreatedEventHandler,
                    ElementEventHandler>();
        }
    }
}
