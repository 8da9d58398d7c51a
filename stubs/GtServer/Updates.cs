using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace GtServer
{
    /// <summary>The update manifest the app reads from GT_UPDATE_URL (here /update/windows.json) and the installer it names.</summary>
    public static class UpdatesApi
    {
        /// <summary>The version the app is built as (src/GT.Windows.csproj): the manifest offers no newer one.</summary>
        const string Version = "1.0.0";

        /// <summary>The installer's bytes: the stand-in publishes no real installer.</summary>
        static readonly byte[] Installer = Encoding.UTF8.GetBytes("GarsaRia " + Version + " installer (stand-in)\n");

        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapGet("/update/windows.json", (HttpRequest request) => new
            {
                version = Version,
                url = request.Scheme + "://" + request.Host + request.PathBase + "/update/GovernmentTyping-Setup-" + Version + ".exe",
                sha256 = Convert.ToHexString(SHA256.HashData(Installer)).ToLowerInvariant(),
            });

            app.MapGet("/update/GovernmentTyping-Setup-" + Version + ".exe",
                () => Results.File(Installer, "application/octet-stream", "GovernmentTyping-Setup-" + Version + ".exe"));
        }
    }
}
