using System;

namespace GT.Core.Api
{
    /// <summary>One signed-in device of the account.</summary>
    public class SessionInfo
    {
        public string Id { get; set; }
        public string UserAgent { get; set; }
        public bool Current { get; set; }
        public DateTime LastSeenAt { get; set; }
    }
}
