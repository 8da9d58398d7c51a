using System;

namespace GT.Core.Api
{
    /// <summary>The signed-in candidate's profile as the site returns it.</summary>
    public class Me
    {
        // No pass on sale runs longer than a year: an end further off than this is the lifetime pass.
        private const double LifetimeAfterDays = 3650;

        public string Name { get; set; }
        public string Email { get; set; }
        public string Picture { get; set; }
        public string Language { get; set; }
        public bool BoardsHidden { get; set; }
        /// <summary>When the pass ends (UTC); null without a pass.</summary>
        public DateTime? PassUntil { get; set; }

        /// <summary>Whole days of pass left, the last part-day counted as one; null without a running pass.</summary>
        public int? PassDaysLeft(DateTime utcNow)
        {
            if (PassUntil == null || PassUntil.Value <= utcNow) return null;
            return (int)Math.Ceiling((PassUntil.Value - utcNow).TotalDays);
        }

        public bool Lifetime(DateTime utcNow)
        {
            return PassUntil != null && (PassUntil.Value - utcNow).TotalDays > LifetimeAfterDays;
        }
    }
}
