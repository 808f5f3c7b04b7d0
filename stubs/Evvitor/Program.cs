// Stand-in for the Evvitor platform's REST API (cannot be had here): answers each GET from a file of its data folder.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;

namespace EvvitorStandIn
{
    /// <summary>
    /// Hosts the stand-in on http://127.0.0.1:PORT. Arguments: --port N (default 5310), --data FOLDER
    /// (default the data folder beside the program), --token TOKEN (default evvitor-standin-token).
    /// A GET of /a/b answers the file data/a/b.json with the API token checked (401 when the
    /// evvitor-auth-token header differs), else the file data/a/b as it is, else 404.
    /// </summary>
    public static class Program
    {
        public static WebApplication Build(string[] args)
        {
            var port = int.Parse(Argument(args, "--port") ?? "5310", CultureInfo.InvariantCulture);
            var dataFolder = Path.GetFullPath(Argument(args, "--data") ?? Path.Combine(AppContext.BaseDirectory, "data"));
            var token = Argument(args, "--token") ?? "evvitor-standin-token";

            // Reads no appsettings.json or environment, so it is the same when hosted beside other web projects.
            var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
            builder.WebHost.UseKestrelCore().ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
            var app = builder.Build();
            app.Run(context => AnswerAsync(context, dataFolder, token));
            return app;
        }

        public static void Main(string[] args)
        {
            var app = Build(args);
            app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("Evvitor stand-in on " + string.Join(", ", app.Urls)));
            app.Run();
        }

        private static Task AnswerAsync(HttpContext context, string dataFolder, string token)
        {
            var path = Path.GetFullPath(Path.Combine(dataFolder, Uri.UnescapeDataString(context.Request.Path.Value ?? "/").TrimStart('/')));
            if (!HttpMethods.IsGet(context.Request.Method) || !path.StartsWith(dataFolder, StringComparison.Ordinal))
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return Task.CompletedTask;
            }

            if (File.Exists(path + ".json"))
            {
                if (context.Request.Headers["evvitor-auth-token"] != token)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return Task.CompletedTask;
                }

                context.Response.ContentType = "application/json; charset=utf-8";
                return context.Response.SendFileAsync(path + ".json");
            }

            if (File.Exists(path))
            {
                context.Response.ContentType = new FileExtensionContentTypeProvider().TryGetContentType(path, out var contentType) ? contentType : "application/octet-stream";
                return context.Response.SendFileAsync(path);
            }

            context.Response.StatusCode = StatusCodes.Status404NotFound;
            return Task.CompletedTask;
        }

        private static string Argument(string[] args, string name)
        {
            var i = Array.IndexOf(args ?? new string[0], name);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        }
    }
}
