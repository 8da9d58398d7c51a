using System;

namespace GT.Core.Api
{
    /// <summary>The signed-in candidate's profile as the site returns it.</summary>
    public class Me
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Picture { get; set; }
        public string Language { get; set; }
        public bool BoardsHidden { get; set; }

        public int? PassDaysLeft(DateTime utcNow)
        {
            throw new NotImplementedException();
        }

        public bool Lifetime(DateTime utcNow)
        {
            throw new NotImplementedException();
        }
    }
}
