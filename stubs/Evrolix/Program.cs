// Stand-in for the Evrolix search engine (cannot be had here): indexes, searches, reports state and converts linked files, in memory.
using System;
using System.Globalization;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;

namespace EvrolixStandIn
{
    /// <summary>
    /// Hosts the stand-in on http://127.0.0.1:PORT (--port N, default 5320).
    /// </summary>
    public static class Program
    {
        public static WebApplication Build(string[] args)
        {
            var i = Array.IndexOf(args ?? new string[0], "--port");
            var port = i >= 0 && i + 1 < args.Length ? int.Parse(args[i + 1], CultureInfo.InvariantCulture) : 5320;

            // Reads no appsettings.json or environment, so it is the same when hosted beside other web projects.
            var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
            builder.WebHost.UseKestrelCore().ConfigureKestrel(o =>
            {
                o.Limits.MaxRequestBodySize = 1L << 28;
                o.Listen(IPAddress.Loopback, port);
            });
            builder.Services.Configure<FormOptions>(o => o.ValueLengthLimit = int.MaxValue);
            var app = builder.Build();
            app.Run(new RequestHandler(new DocumentStore()).HandleAsync);
            return app;
        }

        public static void Main(string[] args)
        {
            var app = Build(args);
            app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("Evrolix stand-in on " + string.Join(", ", app.Urls)));
            app.Run();
        }
    }
}
