/*
 * Holds app-wide values: a data folder under local application data and one API client whose base
 * address can be overridden by GT_API_URL, whose cache sits in that folder, and which is given
 * ReadBundled.
 */
using GT.Core.Api;
using System;
using System.IO;
using System.Reflection;

namespace GT.Windows
{
    /// <summary>The app's one shared connection to the server and its files.</summary>
    public static class Services
    {
        /// <summary>The account's own name, when signed in.</summary>
        public static string CandidateName => Account.CandidateName;

        /// <summary>
        /// Reads the embedded resource "Data." + name as text, or returns null when it does not
        /// exist.
        /// </summary>
        public static string ReadBundled(string name)
        {
            using var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Data." + name);
            if (s == null) return null;
            using var r = new StreamReader(s);
            return r.ReadToEnd();
        }

        public static readonly string DataDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarsaRia");

        public static readonly GtApi Api = new GtApi(
            Environment.GetEnvironmentVariable("GT_API_URL") ?? "https://api.garsaria.example/api/v1",
            Path.Combine(DataDir, "cache"),
            ReadBundled);
    }
}
