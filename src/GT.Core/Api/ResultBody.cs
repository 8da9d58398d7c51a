/*
 * Turns the facts of one finished test into the JSON object that the upload sends to the site's
 * results endpoint. Build copies each Input field under a camel-cased key and adds the attempt's
 * start token and a nested "raw" record when a raw attempt is present.
 */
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
            /// <summary>
            /// The recorded attempt; its start token and keystroke data are uploaded only when it
            /// is set.
            /// </summary>
            public RawAttempt Raw { get; set; }
        }

        /// <summary>The upload body; "localId" lets the upload queue find the entry again.</summary>
        public static JObject Build(Input input)
        {
            // Custom rules always go out as an array, empty when none were set; startToken is null
            // when there is no raw attempt.
            var body = new JObject
            {
                ["clientId"] = input.ClientId,
                ["localId"] = input.LocalId,
                ["exam"] = input.ExamSlug,
                ["examName"] = input.ExamName,
                ["variant"] = input.VariantId,
                ["keyboard"] = input.Keyboard,
                ["passageId"] = input.PassageId,
                ["passageTitle"] = input.PassageTitle,
                ["language"] = input.Language,
                ["elapsedSec"] = input.ElapsedSec,
                ["grossWpm"] = input.GrossWpm,
                ["netWpm"] = input.NetWpm,
                ["accuracy"] = input.Accuracy,
                ["fullMistakes"] = input.FullMistakes,
                ["halfMistakes"] = input.HalfMistakes,
                ["backspaces"] = input.Backspaces,
                ["keystrokes"] = input.Keystrokes,
                ["qualified"] = input.Qualified,
                ["pauses"] = input.Pauses,
                ["pausedSec"] = input.PausedSec,
                ["customRules"] = new JArray((input.CustomRules ?? new List<string>()).ToArray()),
                ["customSetup"] = input.CustomSetup,
                ["signedIn"] = input.SignedIn,
                ["startToken"] = input.Raw?.StartToken,
            };
            // The "raw" object exists only with a raw attempt; its timeline is copied into an
            // array, or left null when there is none.
            if (input.Raw != null)
                body["raw"] = new JObject
                {
                    ["typed"] = input.Raw.Typed,
                    ["elapsedSec"] = input.Raw.ElapsedSec,
                    ["backspaces"] = input.Raw.Backspaces,
                    ["keyPresses"] = input.Raw.KeyPresses,
                    ["timeline"] = input.Raw.Timeline == null ? null : new JArray(input.Raw.Timeline.ToArray()),
                };
            return body;
        }
    }
}
