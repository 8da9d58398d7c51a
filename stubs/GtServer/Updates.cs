using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GtServer
{
    /// <summary>The update manifest the app reads from GT_UPDATE_URL (here /update/windows.json) and the installer it names.</summary>
    public static class UpdatesApi
    {
        /// <summary>The version offered: the one the app is built as (src/GT.Windows.csproj), so no newer one,
        /// unless the stand-in was started with --UpdateVersion=... (then that one, with its own installer).</summary>
        public static void Map(IEndpointRouteBuilder app)
        {
            var version = app.ServiceProvider.GetRequiredService<IConfiguration>()["UpdateVersion"] ?? "1.0.0";

            // The installer's bytes: the stand-in publishes no real installer.
            var installer = Encoding.UTF8.GetBytes("GarsaRia " + version + " installer (stand-in)\n");

            app.MapGet("/update/windows.json", (HttpRequest request) => new
            {
                version,
                url = request.Scheme + "://" + request.Host + request.PathBase + "/update/GovernmentTyping-Setup-" + version + ".exe",
                sha256 = Convert.ToHexString(SHA256.HashData(installer)).ToLowerInvariant(),
            });

            app.MapGet("/update/GovernmentTyping-Setup-" + version + ".exe",
                () => Results.File(installer, "application/octet-stream", "GovernmentTyping-Setup-" + version + ".exe"));
        }
    }
}
