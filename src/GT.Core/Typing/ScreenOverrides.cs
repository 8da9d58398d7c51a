/*
 * Holds a candidate's changes to one variant's screen as nullable fields, where null means "use
 * the exam's value". Clean reads stored JSON, keeps only well-typed, allowed values, then lets
 * DropExamValues clear those equal to the exam's resolved values, so only real differences remain
 * and IsEmpty tells whether any do. Apply lays the overrides over a copy of the exam's ResolvedUi
 * and ToJson stores them back. RuleChanges and RulesFromCodes turn the rule-affecting differences
 * into English and Hindi labels.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GT.Core.Typing
{
    /// <summary>The candidate's own changes to one exam variant's typing screen.</summary>
    public class ScreenOverrides
    {
        public string Look;
        public bool? ShowPassage;
        public bool? HighlightCurrentWord;
        public bool? WordMarks;
        public string Backspace;
        public bool? StopAtLimit;
        public bool? BlockDoubleSpace;

        /// <summary>
        /// The backspace codes in the order offered; Practice uses this same set through
        /// BackspaceChoices.
        /// </summary>
        private static readonly string[] Choices = { "allowed", "disabled", "current-word", "current-and-previous-word" };

        /// <summary>
        /// Keys must match Choices, because RulesFromCodes and BackspaceLabel look codes up here.
        /// </summary>
        private static readonly Dictionary<string, (string En, string Hi)> Labels = new Dictionary<string, (string En, string Hi)>
        {
            ["allowed"] = ("Allowed", "चालू"),
            ["disabled"] = ("Off", "बंद"),
            ["current-word"] = ("Current word only", "सिर्फ़ मौजूदा शब्द"),
            ["current-and-previous-word"] = ("Current and previous word", "मौजूदा और पिछला शब्द"),
        };

        /// <summary>
        /// Returns a clone so no caller can overwrite or reorder the shared array.
        /// </summary>
        public static string[] BackspaceChoices => (string[])Choices.Clone();

        /// <summary>
        /// True when nothing is overridden, for example after DropExamValues has found every value
        /// equal to the exam's.
        /// </summary>
        public bool IsEmpty => Look == null && ShowPassage == null && HighlightCurrentWord == null && WordMarks == null
            && Backspace == null && StopAtLimit == null && BlockDoubleSpace == null;

        /// <summary>
        /// An unknown code is returned as it is, and null stays null.
        /// </summary>
        public static string BackspaceLabel(string code) =>
            code != null && Labels.TryGetValue(code, out var label) ? label.En : code;

        /// <summary>The overrides stored for a variant, keeping only valid values that differ from the exam's.</summary>
        public static ScreenOverrides Clean(ResolvedUi ui, JObject raw)
        {
            var o = new ScreenOverrides();
            // A null raw object gives empty overrides.
            if (raw == null) return o;
            var look = Text(raw, "look");
            if (look == "standard" || look == "tcs") o.Look = look;
            var back = Text(raw, "backspace");
            // A backspace value is kept only if it is one of the Choices or the exam's own code.
            if (back != null && (Array.IndexOf(Choices, back) >= 0 || back == ui.Backspace)) o.Backspace = back;
            // Flags must be JSON booleans; anything else stays null.
            o.ShowPassage = Flag(raw, "showPassage");
            o.HighlightCurrentWord = Flag(raw, "highlightCurrentWord");
            o.WordMarks = Flag(raw, "wordMarks");
            o.StopAtLimit = Flag(raw, "stopAtLimit");
            o.BlockDoubleSpace = Flag(raw, "blockDoubleSpace");
            // The comparison is against the resolved values, so an override equal to a default the
            // exam left unset is dropped too.
            o.DropExamValues(ui);
            return o;
        }

        /// <summary>
        /// A key lookup that is case-sensitive, unlike the one in Practice.Sanitize.
        /// </summary>
        private static string Text(JObject raw, string key) =>
            raw.TryGetValue(key, out var t) && t.Type == JTokenType.String ? (string)t : null;

        private static bool? Flag(JObject raw, string key) =>
            raw.TryGetValue(key, out var t) && t.Type == JTokenType.Boolean ? (bool)t : (bool?)null;

        public JObject ToJson()
        {
            // Writes only the fields that are set, so empty overrides serialize as {}.
            var j = new JObject();
            if (Look != null) j["look"] = Look;
            if (ShowPassage != null) j["showPassage"] = ShowPassage.Value;
            if (HighlightCurrentWord != null) j["highlightCurrentWord"] = HighlightCurrentWord.Value;
            if (WordMarks != null) j["wordMarks"] = WordMarks.Value;
            if (Backspace != null) j["backspace"] = Backspace;
            if (StopAtLimit != null) j["stopAtLimit"] = StopAtLimit.Value;
            if (BlockDoubleSpace != null) j["blockDoubleSpace"] = BlockDoubleSpace.Value;
            return j;
        }

        public ResolvedUi Apply(ResolvedUi exam)
        {
            // Works on a copy so the exam's resolved values can be reused; a null field keeps the
            // exam's value.
            var ui = exam.Copy();
            ui.Look = Look ?? ui.Look;
            ui.ShowPassage = ShowPassage ?? ui.ShowPassage;
            ui.HighlightCurrentWord = HighlightCurrentWord ?? ui.HighlightCurrentWord;
            ui.WordMarks = WordMarks ?? ui.WordMarks;
            ui.Backspace = Backspace ?? ui.Backspace;
            ui.StopAtLimit = StopAtLimit ?? ui.StopAtLimit;
            ui.BlockDoubleSpace = BlockDoubleSpace ?? ui.BlockDoubleSpace;
            return ui;
        }

        /// <summary>The typing rules (backspace, the input limit, double space) that differ from the exam's.</summary>
        public List<RuleChange> RuleChanges(ResolvedUi exam)
        {
            var codes = new List<string>();
            // Only backspace, stop-at-limit and double-space count as rule changes; look, passage
            // display, highlight and word marks are not listed. The codes look like
            // "backspace-disabled" or "no-stop-at-limit".
            if (Backspace != null && Backspace != exam.Backspace) codes.Add("backspace-" + Backspace);
            if (StopAtLimit != null && StopAtLimit != exam.StopAtLimit) codes.Add(StopAtLimit.Value ? "stop-at-limit" : "no-stop-at-limit");
            if (BlockDoubleSpace != null && BlockDoubleSpace != exam.BlockDoubleSpace) codes.Add(BlockDoubleSpace.Value ? "block-double-space" : "allow-double-space");
            return RulesFromCodes(codes);
        }

        public static List<RuleChange> RulesFromCodes(List<string> codes)
        {
            var rules = new List<RuleChange>();
            // A null list gives no rules, and null codes are skipped.
            if (codes == null) return rules;
            foreach (var code in codes)
            {
                if (code == null) continue;
                // An unrecognised code keeps the code itself as both its English and Hindi text.
                string en = code, hi = code;
                // Substring(10) removes the "backspace-" prefix, so "backspace-current-word"
                // becomes "Backspace: current word only".
                if (code.StartsWith("backspace-", StringComparison.Ordinal) && Labels.TryGetValue(code.Substring(10), out var b))
                {
                    en = "Backspace: " + b.En.ToLowerInvariant();
                    hi = "बैकस्पेस: " + b.Hi;
                }
                else if (code == "stop-at-limit") { en = "Typing stops at the input limit"; hi = "टाइपिंग सीमा पर रुकती है"; }
                else if (code == "no-stop-at-limit") { en = "Typing goes on past the input limit"; hi = "टाइपिंग सीमा के बाद भी चलती है"; }
                else if (code == "block-double-space") { en = "A second space in a row is blocked"; hi = "लगातार दूसरा स्पेस बंद"; }
                else if (code == "allow-double-space") { en = "Double spaces allowed"; hi = "लगातार दो स्पेस की अनुमति"; }
                rules.Add(new RuleChange { Code = code, En = en, Hi = hi });
            }
            return rules;
        }

        /// <summary>
        /// A shallow clone; the fields are strings and nullable bools.
        /// </summary>
        public ScreenOverrides Copy() => (ScreenOverrides)MemberwiseClone();

        /// <summary>Forgets every value that is the same as the exam's own.</summary>
        public void DropExamValues(ResolvedUi exam)
        {
            // A null override stays null, and a nullable bool equals the exam's bool only when it
            // holds that same value.
            if (Look == exam.Look) Look = null;
            if (ShowPassage == exam.ShowPassage) ShowPassage = null;
            if (HighlightCurrentWord == exam.HighlightCurrentWord) HighlightCurrentWord = null;
            if (WordMarks == exam.WordMarks) WordMarks = null;
            if (Backspace == exam.Backspace) Backspace = null;
            if (StopAtLimit == exam.StopAtLimit) StopAtLimit = null;
            if (BlockDoubleSpace == exam.BlockDoubleSpace) BlockDoubleSpace = null;
        }
    }
}
