// Stand-in for the site's API (the server the app talks to through GT_API_URL). It keeps everything in
// memory and serves, under /api/v1, every endpoint the app's GtApi calls, working from the same catalogue
// and passages the app bundles and from what it is sent. Start: dotnet run --project stubs/GtServer -- --urls http://127.0.0.1:5080
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GtServer
{
    /// <summary>Builds the stand-in server, for its own process and for tests that run it in-process.</summary>
    public static class GtServerApp
    {
        /// <summary>The app with every endpoint mapped; the clock decides "now" (the system clock when null).</summary>
        public static WebApplication Build(string[] args, TimeProvider clock = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddSingleton(new Site(clock ?? TimeProvider.System));
            var app = builder.Build();
            var api = app.MapGroup("/api/v1");
            ContentApi.Map(api);
            ResultsApi.Map(api);
            LiveApi.Map(api);
            GamesApi.Map(api);
            AccountsApi.Map(api);
            GoogleApi.Map(api);
            SupportApi.Map(api);
            AssistantApi.Map(api);
            BillingApi.Map(api);
            UpdatesApi.Map(app);
            return app;
        }
    }

    /// <summary>Starts the stand-in server.</summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            GtServerApp.Build(args).Run();
        }
    }
}
