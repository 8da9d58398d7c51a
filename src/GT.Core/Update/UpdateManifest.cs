using System;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GT.Core.Update
{
    /// <summary>The published update manifest: the latest version and where its installer is.</summary>
    public class UpdateManifest
    {
        public string Version { get; set; }
        public string Url { get; set; }
        /// <summary>The installer's SHA-256, in hex.</summary>
        public string Sha256 { get; set; }

        public static UpdateManifest Parse(string json)
        {
            try
            {
                var m = JObject.Parse(json ?? "").ToObject<UpdateManifest>();
                if (ParseVersion(m.Version) == null || string.IsNullOrWhiteSpace(m.Url) || string.IsNullOrWhiteSpace(m.Sha256))
                    return null;
                return m;
            }
            catch (JsonException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>"1.2.3" or "v1.2.3.0" as a four-part version (missing parts are 0); null if it is not one.</summary>
        public static Version ParseVersion(string text)
        {
            var t = (text ?? "").Trim();
            if (t.StartsWith("v", StringComparison.OrdinalIgnoreCase)) t = t.Substring(1);
            if (!System.Version.TryParse(t, out var v)) return null;
            return new Version(v.Major, v.Minor, Math.Max(0, v.Build), Math.Max(0, v.Revision));
        }

        /// <summary>A newer version than the running one, downloaded from the allowed host only.</summary>
        public bool IsUpdateFor(Version running, string allowedHost)
        {
            var latest = ParseVersion(Version);
            if (latest == null || running == null || latest <= ParseVersion(running.ToString())) return false;
            if (!Uri.TryCreate(Url, UriKind.Absolute, out var uri)) return false;
            if (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp) return false;
            return string.Equals(uri.Host, allowedHost, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The file exists and its SHA-256 is the manifest's.</summary>
        public bool Matches(string filePath)
        {
            if (string.IsNullOrWhiteSpace(Sha256) || !File.Exists(filePath)) return false;
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(filePath))
            {
                var hex = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
                return string.Equals(hex, Sha256.Trim(), StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
