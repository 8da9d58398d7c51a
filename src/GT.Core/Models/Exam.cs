using System.Collections.Generic;
using System.Linq;

namespace GT.Core.Models
{
    /// <summary>A typing exam of the catalogue, with its language and keyboard variants.</summary>
    public class Exam
    {
        public string Slug { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Summary { get; set; }
        public string Status { get; set; }
        public string Category { get; set; }
        public string Body { get; set; }
        public List<string> Keywords { get; set; }
        public List<ExamVariant> Variants { get; set; }
        public NextTest NextTest { get; set; }

        public ExamVariant FindVariant(string id)
        {
            // A run without a stored variant id (older practice runs) is the exam's only setup.
            if (id == null) return Variants?.FirstOrDefault();
            return Variants?.FirstOrDefault(v => v.Id == id);
        }
    }
}
