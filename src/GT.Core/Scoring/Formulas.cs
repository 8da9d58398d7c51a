/*
 * Applies an exam's marking rule to an Analysis from the Analyzer and returns speeds, a verdict,
 * tiles and worked calculation lines in English or Hindi. Evaluate first works out the time, the
 * words (keystrokes ÷ 5), the mistakes (a full mistake counts 1 and a half 0.5) and the error
 * percentage. The percentage is over the passage words of the attempted part, taken from the
 * alignment ops. It then fills the common tiles and calc lines. Next, profile.Rule picks the
 * error-limit, marks or net-speed branch. Each branch sets Qualified and Reason and may insert a
 * tile at a fixed position in the common list.
 */
using System;
using System.Linq;
using GT.Core.Models;
using GT.Core.Text;

namespace GT.Core.Scoring
{
    /// <summary>Each exam's marking rule, applied to an analysed attempt.</summary>
    public static class Formulas
    {
        internal const string NetSpeedRule = "net-speed";
        internal const string ErrorLimitRule = "error-limit";
        internal const string MarksRule = "marks";

        public static FormulaResult Evaluate(Analysis a, ScoringProfile profile, ExamVariant v, string basis, string lang)
        {
            // Only "hi" gives Hindi text. Any other language code falls back to English.
            bool hi = lang == "hi";
            string T(string en, string hindi) => hi ? hindi : en;

            // "duration" divides by the full test time. Any other basis divides by the time the
            // user actually took.
            bool fullTime = basis == "duration";
            double seconds = fullTime ? (a.DurationSec > 0 ? a.DurationSec : v.DurationSec) : a.ElapsedSec;
            // At least one second is used, so an empty time gives 1/60 minute instead of a
            // division by zero.
            double minutes = Math.Max(seconds, 1) / 60.0;
            double words = a.Keystrokes / 5.0;
            // For example, 3 full mistakes and 2 half mistakes give 3 + 2 × 0.5 = 4.
            double mistakes = a.Full + a.Half * 0.5;
            int passageWords = PassageWords(a);
            // For example, 4 mistakes over 80 passage words is 5%. With no passage words the
            // percentage is 0.
            double errorPct = passageWords > 0 ? mistakes / passageWords * 100 : 0;
            double target = profile.TargetWpm ?? v.TargetWpm;
            string rule = profile.Rule ?? NetSpeedRule;

            // For example, 250 keystrokes in 2 minutes with 4 mistakes gives 50 words, a gross
            // speed of 25 and a net speed of (50 − 4) ÷ 2 = 23. Net speed never goes below 0, and
            // accuracy is 0 when no passage words were reached.
            var r = new FormulaResult
            {
                GrossWpm = Round2(words / minutes),
                NetWpm = Round2(Math.Max(0, (words - mistakes) / minutes)),
                Accuracy = passageWords > 0 ? Round2(Math.Max(0, 100 - errorPct)) : 0,
                Estimated = profile.Estimated,
            };
            // The comparison uses the rounded net speed, the same value the tile shows.
            bool fast = r.NetWpm >= target;

            // The order of the tiles matters. The error-limit branch inserts at index 3, just
            // after Accuracy, and the marks branch inserts at index 0.
            r.Tiles.Add(new ResultTile { Label = T("Gross speed", "ग्रॉस स्पीड"), Value = F2(r.GrossWpm), Hint = T("wpm, mistakes included", "wpm, गलतियों समेत") });
            r.Tiles.Add(new ResultTile
            {
                Label = T("Net speed", "नेट स्पीड"), Value = F2(r.NetWpm),
                Hint = T("target " + Num(target) + " wpm", "लक्ष्य " + Num(target) + " wpm"), Tone = fast ? "good" : "bad",
            });
            r.Tiles.Add(new ResultTile { Label = T("Accuracy", "शुद्धता"), Value = F2(r.Accuracy) + "%" });
            r.Tiles.Add(new ResultTile { Label = T("Full mistakes", "फुल गलतियाँ"), Value = a.Full.ToString(), Tone = a.Full > 0 ? "bad" : "good" });
            r.Tiles.Add(new ResultTile { Label = T("Half mistakes", "हाफ़ गलतियाँ"), Value = a.Half.ToString(), Tone = a.Half > 0 ? "warn" : "good" });
            r.Tiles.Add(new ResultTile { Label = T("Keystrokes", "की-स्ट्रोक"), Value = a.Keystrokes.ToString() });
            r.Tiles.Add(new ResultTile { Label = T("Extra spaces", "अतिरिक्त स्पेस"), Value = a.ExtraSpaces.ToString(), Tone = a.ExtraSpaces > 0 ? "warn" : null });

            r.Calc.Add(T("Keystrokes " + a.Keystrokes + " ÷ 5 = " + Num(words) + " words",
                "की-स्ट्रोक " + a.Keystrokes + " ÷ 5 = " + Num(words) + " शब्द"));
            r.Calc.Add(T("Time " + Num(minutes) + " minutes (" + (fullTime ? "full time" : "time taken") + ")",
                "समय " + Num(minutes) + " मिनट (" + (fullTime ? "पूरा समय" : "लगा समय") + ")"));
            r.Calc.Add(T("Gross speed = " + Num(words) + " ÷ " + Num(minutes) + " = " + F2(r.GrossWpm) + " wpm",
                "ग्रॉस स्पीड = " + Num(words) + " ÷ " + Num(minutes) + " = " + F2(r.GrossWpm) + " wpm"));
            r.Calc.Add(T("Mistakes = " + a.Full + " full + " + a.Half + " half × 0.5 = " + Num(mistakes),
                "गलतियाँ = " + a.Full + " फुल + " + a.Half + " हाफ़ × 0.5 = " + Num(mistakes)));
            r.Calc.Add(T("Net speed = (" + Num(words) + " − " + Num(mistakes) + ") ÷ " + Num(minutes) + " = " + F2(r.NetWpm) + " wpm",
                "नेट स्पीड = (" + Num(words) + " − " + Num(mistakes) + ") ÷ " + Num(minutes) + " = " + F2(r.NetWpm) + " wpm"));
            r.Calc.Add(T("Accuracy = 100 − " + Num(mistakes) + " ÷ " + passageWords + " passage words × 100 = " + F2(r.Accuracy) + "%",
                "शुद्धता = 100 − " + Num(mistakes) + " ÷ " + passageWords + " पैसेज शब्द × 100 = " + F2(r.Accuracy) + "%"));
            // Built once. The net-speed branch always appends it, and the error-limit branch
            // appends it only when the attempt is not disqualified.
            string speedLine = fast
                ? T("Target " + Num(target) + " wpm: " + F2(r.NetWpm) + " ≥ " + Num(target), "लक्ष्य " + Num(target) + " wpm: " + F2(r.NetWpm) + " ≥ " + Num(target))
                : T("Target " + Num(target) + " wpm: " + F2(r.NetWpm) + " < " + Num(target), "लक्ष्य " + Num(target) + " wpm: " + F2(r.NetWpm) + " < " + Num(target));

            if (rule == ErrorLimitRule)
            {
                // A profile without a limit is allowed 5%.
                double limit = profile.MaxErrorPct ?? 5;
                // The rounded percentage is compared, so 5.004% reads as 5.00 and is not over a 5%
                // limit.
                r.Disqualified = Round2(errorPct) > limit;
                r.Qualified = !r.Disqualified && fast;
                // TypedWpm is set only for a disqualified attempt and stays null otherwise.
                if (r.Disqualified) r.TypedWpm = r.NetWpm;
                r.Tiles.Insert(3, new ResultTile
                {
                    Label = T("Error %", "त्रुटि %"), Value = F2(errorPct) + "%",
                    Hint = T("limit " + Num(limit) + "%", "सीमा " + Num(limit) + "%"),
                    Tone = r.Disqualified ? "bad" : "good",
                });
                r.Calc.Add(T("Error % = " + Num(mistakes) + " ÷ " + passageWords + " × 100 = " + F2(errorPct) + "% (limit " + Num(limit) + "%)",
                    "त्रुटि % = " + Num(mistakes) + " ÷ " + passageWords + " × 100 = " + F2(errorPct) + "% (सीमा " + Num(limit) + "%)"));
                if (!r.Disqualified) r.Calc.Add(speedLine);
                r.Reason = r.Disqualified
                    ? T("Errors " + F2(errorPct) + "% are over the " + Num(limit) + "% allowed" + (string.IsNullOrEmpty(profile.Label) ? "" : " for " + profile.Label) + ".",
                        "त्रुटियाँ " + F2(errorPct) + "%, " + (string.IsNullOrEmpty(profile.Label) ? "" : profile.Label + " के लिए ") + "अनुमत " + Num(limit) + "% से ज़्यादा।")
                    : fast
                    ? T("Errors " + F2(errorPct) + "% within the " + Num(limit) + "% allowed, and net speed " + F2(r.NetWpm) + " wpm meets the target of " + Num(target) + " wpm.",
                        "त्रुटियाँ " + F2(errorPct) + "%, अनुमत " + Num(limit) + "% के अंदर, और नेट स्पीड " + F2(r.NetWpm) + " wpm ने " + Num(target) + " wpm का लक्ष्य पूरा किया।")
                    : T("Errors " + F2(errorPct) + "% within the " + Num(limit) + "% allowed, but net speed " + F2(r.NetWpm) + " wpm is below the target of " + Num(target) + " wpm.",
                        "त्रुटियाँ " + F2(errorPct) + "%, अनुमत " + Num(limit) + "% के अंदर, पर नेट स्पीड " + F2(r.NetWpm) + " wpm, " + Num(target) + " wpm के लक्ष्य से कम।");
            }
            else if (rule == MarksRule)
            {
                // Without profile values, the total is 25 marks, full marks come at the target
                // speed and the pass mark is 0.
                double total = profile.MarksTotal ?? 25;
                double fullAt = profile.FullMarksWpm ?? target;
                double pass = profile.PassMarks ?? 0;
                // Marks grow linearly with net speed and stop at the total. For example, with a
                // total of 25 and full marks at 30 wpm, 24 wpm gives 25 × 0.8 = 20 and 36 wpm
                // gives 25. A fullAt below 1 counts as 1.
                r.Marks = new ScoreMarks { Value = Round2(total * Math.Min(1, r.NetWpm / Math.Max(fullAt, 1))), Total = total };
                r.Qualified = r.Marks.Value >= pass;
                // At index 0, the marks tile comes before the speed tiles.
                r.Tiles.Insert(0, new ResultTile
                {
                    Label = T("Marks", "अंक"), Value = F2(r.Marks.Value) + " / " + Num(total),
                    Hint = T("pass mark " + Num(pass), "पास अंक " + Num(pass)), Tone = r.Qualified ? "good" : "bad",
                });
                r.Calc.Add(T("Marks = " + Num(total) + " × " + F2(r.NetWpm) + " ÷ " + Num(fullAt) + " = " + F2(r.Marks.Value) + " (at most " + Num(total) + ")",
                    "अंक = " + Num(total) + " × " + F2(r.NetWpm) + " ÷ " + Num(fullAt) + " = " + F2(r.Marks.Value) + " (अधिकतम " + Num(total) + ")"));
                r.Calc.Add(T("Pass mark " + Num(pass) + ": " + F2(r.Marks.Value) + (r.Qualified ? " ≥ " : " < ") + Num(pass),
                    "पास अंक " + Num(pass) + ": " + F2(r.Marks.Value) + (r.Qualified ? " ≥ " : " < ") + Num(pass)));
                r.Reason = r.Qualified
                    ? T(F2(r.Marks.Value) + " marks out of " + Num(total) + " reach the pass mark of " + Num(pass) + ".",
                        Num(total) + " में से " + F2(r.Marks.Value) + " अंक, पास अंक " + Num(pass) + " पूरे।")
                    : T(F2(r.Marks.Value) + " marks out of " + Num(total) + " are below the pass mark of " + Num(pass) + ".",
                        Num(total) + " में से " + F2(r.Marks.Value) + " अंक, पास अंक " + Num(pass) + " से कम।");
            }
            else
            {
                // The net-speed rule, which also handles any rule string other than the two named
                // above.
                r.Qualified = fast;
                r.Calc.Add(speedLine);
                r.Reason = fast
                    ? T("Net speed " + F2(r.NetWpm) + " wpm meets the target of " + Num(target) + " wpm.",
                        "नेट स्पीड " + F2(r.NetWpm) + " wpm ने " + Num(target) + " wpm का लक्ष्य पूरा किया।")
                    : T("Net speed " + F2(r.NetWpm) + " wpm is below the target of " + Num(target) + " wpm.",
                        "नेट स्पीड " + F2(r.NetWpm) + " wpm, " + Num(target) + " wpm के लक्ष्य से कम।");
            }
            return r;
        }

        public static string F2(double value) => Js.ToFixed(value, 2);

        /// <summary>
        /// Reads only the first profile. With no profiles the result is false.
        /// </summary>
        public static bool KrutiCaseFull(ExamVariant v) =>
            v.Profiles != null && v.Profiles.Count > 0 && v.Profiles[0].KrutiCaseFull;

        /// <summary>The passage words of the attempted part.</summary>
        internal static int PassageWords(Analysis a) =>
            a.Ops.Where(o => o.Original != null).Sum(o => Js.SplitWords(o.Original).Count);

        /// <summary>
        /// Scales by 100, rounds with Js.Round and scales back. The speeds, accuracy, marks and the
        /// error-limit test all use it.
        /// </summary>
        internal static double Round2(double x) => Js.Round(x * 100) / 100;

        /// <summary>
        /// Numbers in the calc lines and hints are rounded to two places first and then written
        /// with Js.ToJsString.
        /// </summary>
        private static string Num(double x) => Js.ToJsString(Round2(x));
    }
}
