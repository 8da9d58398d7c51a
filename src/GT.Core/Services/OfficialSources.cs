using System;
using System.Collections.Generic;
using GT.Core.Models;

namespace GT.Core.Services
{
    /// <summary>The official websites and notices behind each exam's rules.</summary>
    public static class OfficialSources
    {
        public static string HostOf(string url)
        {
            throw new NotImplementedException();
        }

        public static OfficialSite SiteOf(Exam exam)
        {
            throw new NotImplementedException();
        }

        public static IList<OfficialSite> Notices(Exam exam)
        {
            throw new NotImplementedException();
        }
    }
}
