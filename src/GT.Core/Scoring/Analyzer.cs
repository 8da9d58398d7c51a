using System;
using GT.Core.Models;

namespace GT.Core.Scoring
{
    /// <summary>Compares a typed attempt with its passage word by word.</summary>
    public static class Analyzer
    {
        public static Analysis AnalyzeAttempt(RawAttempt raw, double durationSec, bool krutiCaseFull)
        {
            throw new NotImplementedException();
        }
    }
}
