/*
 * Wires up configuration, services and the HTTP pipeline for the host. ConnectionStrings is bound
 * from configuration, and Razor Pages and the provider are registered. Requests pass through
 * exception handling, HTTPS redirection and static files, then routing, and finally reach
 * controller and page endpoints.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Evvitor.Service.UniqueIdService.Config;
using Evvitor.Service.UniqueIdService.ProviderContracts;
using Evvitor.Service.UniqueIdService.ProviderImplementations;

namespace Evvitor.Service.UniqueIdService {
    public class Startup {
        public Startup(IConfiguration configuration) {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env) {
            if (env.IsDevelopment()) {
                app.UseDeveloperExceptionPage();
            }
            else {
                // Outside development, unhandled exceptions re-execute the Error page.
                app.UseExceptionHandler("/Error");
                app.UseHsts();
            }

            app.UseHttpsRedirection();
            app.UseStaticFiles();

            // Routing must come before UseEndpoints so that a matched endpoint exists when the
            // endpoints run.
            app.UseRouting();

            app.UseEndpoints(endpoints => {
                endpoints.MapControllers();
                endpoints.MapRazorPages();
            });
        }

        public void ConfigureServices(IServiceCollection services) {
            services.Configure<ConnectionStrings>(Configuration.GetSection("ConnectionStrings"));

            services.AddRazorPages();

            // Transient: every controller instance gets a new provider, and that provider's
            // constructor runs the schema setup batch.
            services.AddTransient<IUniqueIdProvider, UniqueIdProvider>();
        }
    }
}
