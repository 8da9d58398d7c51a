using System;
using System.Collections.Generic;

namespace GT.Core.Models
{
    /// <summary>Free-text search over the exam catalogue, in English and Hindi.</summary>
    public static class ExamSearch
    {
        public static List<Exam> Search(IEnumerable<Exam> exams, string query)
        {
            throw new NotImplementedException();
        }
    }
}
