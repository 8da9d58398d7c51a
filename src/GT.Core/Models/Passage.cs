/*
 * Holds one passage's identifiers, its text and its counts as plain properties with no logic; the
 * counts are nullable, so a passage can come without them.
 */
namespace GT.Core.Models
{
    /// <summary>A typing passage; list answers leave the text empty.</summary>
    public class Passage
    {
        public string Id { get; set; }
        public string Slug { get; set; }
        public string Key { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string Kruti { get; set; }
        public string Language { get; set; }
        /// <summary>
        /// Null means no count was given, which is not the same as zero.
        /// </summary>
        public int? WordCount { get; set; }
        public int? CharCount { get; set; }
        public string Difficulty { get; set; }
        public string Credit { get; set; }
    }
}
