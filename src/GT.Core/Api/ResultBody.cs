using System;
using System.Collections.Generic;
using GT.Core.Models;
using Newtonsoft.Json.Linq;

namespace GT.Core.Api
{
    /// <summary>Builds the JSON body of a finished result for upload.</summary>
    public static class ResultBody
    {
        /// <summary>The facts of one finished result.</summary>
        public class Input
        {
            public string ClientId { get; set; }
            public string LocalId { get; set; }
            public string ExamSlug { get; set; }
            public string ExamName { get; set; }
            public string VariantId { get; set; }
            public string Keyboard { get; set; }
            public string PassageId { get; set; }
            public string PassageTitle { get; set; }
            public string Language { get; set; }
            public double ElapsedSec { get; set; }
            public double GrossWpm { get; set; }
            public double NetWpm { get; set; }
            public double Accuracy { get; set; }
            public double FullMistakes { get; set; }
            public double HalfMistakes { get; set; }
            public int Backspaces { get; set; }
            public int Keystrokes { get; set; }
            public bool Qualified { get; set; }
            public int Pauses { get; set; }
            public double PausedSec { get; set; }
            public List<string> CustomRules { get; set; }
            public bool CustomSetup { get; set; }
            public bool SignedIn { get; set; }
            public RawAttempt Raw { get; set; }
        }

        public static JObject Build(Input input)
        {
            throw new NotImplementedException();
        }
    }
}
