using System;
using System.Collections.Generic;

namespace GT.Core.Learn
{
    /// <summary>Lesson analysis: the report of a run, its stars, and the weakest keys.</summary>
    public static class Metrics
    {
        public static LessonResult Analyze(List<Press> presses)
        {
            throw new NotImplementedException();
        }

        public static int Stars(double accuracy, double unaided)
        {
            throw new NotImplementedException();
        }

        public static IEnumerable<WeakKey> WeakKeys(IDictionary<string, double[]> keys, int n)
        {
            throw new NotImplementedException();
        }
    }
}
