using System.Collections.Generic;
using System.Linq;
using GT.Core.Learn;

namespace GT.Core.Scoring
{
    /// <summary>Slips counted per physical key, for the key heat map.</summary>
    public class KeyErrors
    {
        public Dictionary<string, int> ByKey = new Dictionary<string, int>();
        public int Max;
        public int Total;

        /// <summary>
        /// The keys of the characters the wrong words missed, on the language's layout (English QWERTY, Hindi
        /// InScript). A slip in case alone is a slip of Shift.
        /// </summary>
        public static KeyErrors From(List<DiffOp> ops, string language)
        {
            var errors = new KeyErrors();
            foreach (DiffOp op in ops)
            {
                if (op.Kind == OpKind.Same || op.Original == null || op.Typed == null || op.Reason == Analyzer.TransposedWords)
                    continue;
                foreach (CharEdit edit in Insights.CharEdits(op.Original, op.Typed))
                {
                    if (edit.Kind == "ins") continue;
                    if (edit.Kind == "sub" && edit.Want.ToLowerInvariant() == edit.Got.ToLowerInvariant())
                    {
                        // The letter was right: Shift was missed, or pressed when it should not have been.
                        var key = LearnKeys.KeyFor(edit.Want, language);
                        var pressed = LearnKeys.KeyFor(edit.Got, language);
                        if (key != null && key.Value.Shift) errors.Add(LearnKeys.Step(key.Value.Code, true).ShiftCode);
                        else if (pressed != null && pressed.Value.Shift) errors.Add(LearnKeys.Step(pressed.Value.Code, true).ShiftCode);
                        continue;
                    }
                    foreach (string ch in GT.Core.Text.Js.CodePoints(edit.Want))
                    {
                        var key = LearnKeys.KeyFor(ch, language);
                        if (key != null) errors.Add(key.Value.Code);
                    }
                }
            }
            errors.Max = errors.ByKey.Count > 0 ? errors.ByKey.Values.Max() : 0;
            return errors;
        }

        private void Add(string code)
        {
            ByKey.TryGetValue(code, out int n);
            ByKey[code] = n + 1;
            Total++;
        }
    }
}
