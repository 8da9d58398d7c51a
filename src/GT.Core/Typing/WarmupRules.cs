using System;
using GT.Core.Models;

namespace GT.Core.Typing
{
    /// <summary>The warm-up an exam variant offers before the real test.</summary>
    public static class WarmupRules
    {
        public static Tuple<double, Passage> For(ExamVariant v)
        {
            throw new NotImplementedException();
        }
    }
}
