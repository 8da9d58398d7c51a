using System;

namespace GT.Core.Update
{
    /// <summary>The published update manifest: the latest version and where its installer is.</summary>
    public class UpdateManifest
    {
        public string Version { get; set; }
        public string Url { get; set; }

        public static UpdateManifest Parse(string json)
        {
            throw new NotImplementedException();
        }

        public static Version ParseVersion(string text)
        {
            throw new NotImplementedException();
        }

        public bool IsUpdateFor(Version running, string allowedHost)
        {
            throw new NotImplementedException();
        }

        public bool Matches(string filePath)
        {
            throw new NotImplementedException();
        }
    }
}
