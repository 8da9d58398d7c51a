using System;
using System.Collections.Generic;
using GT.Core.Models;
using Newtonsoft.Json.Linq;

namespace GT.Core.Typing
{
    /// <summary>Custom practice rules: keyboards, times, limits, rule sources and the practice exam they build.</summary>
    public static class Practice
    {
        public static IReadOnlyList<PracticeKeyboard> Keyboards => throw new NotImplementedException();

        public static PracticeConfig Default => throw new NotImplementedException();

        public static double[] Durations => throw new NotImplementedException();

        public static int[] Limits => throw new NotImplementedException();

        public static string[] Backspaces => throw new NotImplementedException();

        public static Dictionary<string, string> BackspaceLabel => throw new NotImplementedException();

        public static string LanguageOf(string keyboard)
        {
            throw new NotImplementedException();
        }

        public static List<RuleSource> RuleSources(IEnumerable<Exam> exams)
        {
            throw new NotImplementedException();
        }

        public static RuleSource FindSource(IEnumerable<RuleSource> sources, string key)
        {
            throw new NotImplementedException();
        }

        public static (Exam Exam, ExamVariant Variant) Build(PracticeConfig config, RuleSource source)
        {
            throw new NotImplementedException();
        }

        public static PracticeConfig WithKeyboard(PracticeConfig config, string keyboard, List<RuleSource> sources)
        {
            throw new NotImplementedException();
        }

        public static PracticeConfig ApplySource(PracticeConfig config, RuleSource source)
        {
            throw new NotImplementedException();
        }

        public static PassageQuery Query(PracticeConfig config, RuleSource source)
        {
            throw new NotImplementedException();
        }

        public static double DefaultTarget(string keyboard)
        {
            throw new NotImplementedException();
        }

        public static string FmtDuration(double minutes)
        {
            throw new NotImplementedException();
        }

        public static PracticeConfig Sanitize(JToken raw)
        {
            throw new NotImplementedException();
        }
    }
}
