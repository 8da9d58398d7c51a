using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GT.Core.Models
{
    /// <summary>Free-text search over the exam catalogue, in English and Hindi.</summary>
    public static class ExamSearch
    {
        /// <summary>The exams whose names, body, slug or keywords hold every word of the query, in the order given; all of them for an empty query.</summary>
        public static List<Exam> Search(IEnumerable<Exam> exams, string query)
        {
            var words = Fold(query).Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return exams.ToList();
            return exams.Where(e =>
            {
                var text = Fold(string.Join(" ", new[] { e.Slug, e.ShortName, e.Name, e.Body, e.Summary }
                    .Concat(e.Keywords ?? new List<string>())));
                return words.All(w => text.Contains(w));
            }).ToList();
        }

        // Lower case, and one Unicode form, so that a nukta typed as one code point or two matches.
        static string Fold(string s) => (s ?? "").Normalize(NormalizationForm.FormC).ToLowerInvariant();
    }
}
