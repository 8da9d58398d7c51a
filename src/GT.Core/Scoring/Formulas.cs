using System;
using GT.Core.Models;

namespace GT.Core.Scoring
{
    /// <summary>Each exam's marking rule, applied to an analysed attempt.</summary>
    public static class Formulas
    {
        public static FormulaResult Evaluate(Analysis a, ScoringProfile profile, ExamVariant v, string basis, string lang)
        {
            throw new NotImplementedException();
        }

        public static string F2(double value)
        {
            throw new NotImplementedException();
        }

        public static bool KrutiCaseFull(ExamVariant v)
        {
            throw new NotImplementedException();
        }
    }
}
