/*
 * Carries one session's passage, typed text, times and counts as plain properties with no logic.
 */
using System.Collections.Generic;

namespace GT.Core.Models
{
    /// <summary>What a typing session produced, before any scoring.</summary>
    public class RawAttempt
    {
        public string Original { get; set; }
        public string Typed { get; set; }
        public double ElapsedSec { get; set; }
        public int Backspaces { get; set; }
        public int KeyPresses { get; set; }
        /// <summary>
        /// Unlike KeyPresses and Backspaces, these nullable fields can be null, meaning the session
        /// did not record them rather than recording zero.
        /// </summary>
        public int? RawKeys { get; set; }
        public string Language { get; set; }
        public int? Pauses { get; set; }
        public double? PausedSec { get; set; }
        public List<int> Timeline { get; set; }
        public string StartToken { get; set; }
    }
}
