using System;
using System.Collections.Generic;
using System.IO;
using GT.Core.Models;
using Newtonsoft.Json;

namespace GT.Core.Services
{
    /// <summary>The official websites and notices behind each exam's rules.</summary>
    public static class OfficialSources
    {
        /// <summary>The bundled list: the recruiting bodies' sites, and per exam slug its site and notices.</summary>
        class SourceList
        {
            public Dictionary<string, OfficialSite> Sites { get; set; } = new Dictionary<string, OfficialSite>();
            public Dictionary<string, ExamSources> Exams { get; set; } = new Dictionary<string, ExamSources>();
        }

        class ExamSources
        {
            public string Site { get; set; }
            public List<OfficialSite> Notices { get; set; } = new List<OfficialSite>();
        }

        static SourceList _list;

        static SourceList List
        {
            get
            {
                if (_list != null) return _list;
                using (var stream = typeof(OfficialSources).Assembly.GetManifestResourceStream("GT.Core.official-sources.json"))
                using (var reader = new StreamReader(stream))
                    return _list = JsonConvert.DeserializeObject<SourceList>(reader.ReadToEnd());
            }
        }

        /// <summary>The host name of a link without "www.", as its link text; the link itself when it is not a web address.</summary>
        public static string HostOf(string url)
        {
            if (!Uri.TryCreate(url ?? "", UriKind.Absolute, out var uri) || string.IsNullOrEmpty(uri.Host)) return url ?? "";
            var host = uri.Host;
            return host.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? host.Substring(4) : host;
        }

        /// <summary>The official website of the body that holds the exam; null when none is known.</summary>
        public static OfficialSite SiteOf(Exam exam)
        {
            if (exam?.Slug == null || !List.Exams.TryGetValue(exam.Slug, out var sources) || sources.Site == null) return null;
            return List.Sites.TryGetValue(sources.Site, out var site) ? site : null;
        }

        /// <summary>The official notices the exam's rules come from; empty when none is known.</summary>
        public static IList<OfficialSite> Notices(Exam exam)
        {
            if (exam?.Slug == null || !List.Exams.TryGetValue(exam.Slug, out var sources)) return new List<OfficialSite>();
            return sources.Notices ?? new List<OfficialSite>();
        }
    }
}
