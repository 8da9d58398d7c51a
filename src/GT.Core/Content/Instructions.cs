/*
 * Builds the numbered instruction lines shown before a test from an exam variant, its resolved
 * screen rules and the chosen practice settings. Rules appends sentences in a fixed order:
 * duration and clock start, language and keyboard, passage size and marking limit, how the passage
 * is shown, Backspace, spacing, submitting, the qualifying speed, then the warm-up and helper
 * notes. Duration, KeyboardNote and BackspaceRule turn raw seconds and codes into sentences. Text
 * between ** marks is meant to show in bold.
 */
using System.Collections.Generic;
using GT.Core.Models;
using GT.Core.Text;
using GT.Core.Typing;

namespace GT.Core.Content
{
    /// <summary>The numbered instructions shown before a test, written from the exam's rules.</summary>
    public static class Instructions
    {
        /// <summary>The instruction lines (with **bold** marks) for this variant, its resolved screen rules, the chosen keyboard and passage, and the practice settings.</summary>
        public static List<string> Rules(ExamVariant variant, ResolvedUi ui, string keyboard, string passageText, bool helpers, bool onScreen, double? warmupSec)
        {
            // The order of the Add calls is the order the candidate reads the lines.
            var rules = new List<string>();
            rules.Add("The test lasts **" + Duration(variant.DurationSec) + "**. " + (helpers
                ? "With practice helpers on, the clock starts with your first key press."
                : "The clock starts as soon as the typing screen opens, as in the exam hall."));

            rules.Add("Type in **" + Labels.Language(variant.Language) + "** with the **" + Labels.Keyboard(keyboard) + "** keyboard. " + KeyboardNote(keyboard));

            var limit = variant.Passage;
            // limitText stays null when the variant has no passage limit or its size is zero; any
            // unit other than "words" is read as keystrokes.
            string limitText = limit != null && limit.Size > 0
                ? Labels.IndianNumber(limit.Size) + (limit.Unit == "words" ? " words" : " keystrokes")
                : null;
            // The passage line is written only when passage text is given, and its word count
            // comes from that text, not from the limit.
            if (!string.IsNullOrEmpty(passageText))
            {
                string line = "The passage has **" + Labels.IndianNumber(Js.SplitWords(passageText).Count) + " words**.";
                if (limitText != null) line += " Your typing is marked up to **" + limitText + "**.";
                // The stop-at-limit sentence needs both the rule and a known limit, since it
                // refers to the limit named just before it.
                if (ui.StopAtLimit && limitText != null) line += " Typing stops after the word that crosses this limit; Backspace still works.";
                if (ui.AllowRepeatPassage) line += " If you reach the end before the time is over, the passage starts again from the top.";
                rules.Add(line);
            }

            // Paper mode is checked first, so it wins over ShowPassage; onScreen changes the
            // wording only in paper mode.
            if (ui.PaperMode)
                rules.Add(onScreen
                    ? "In the real exam the passage is handed out **on paper**. You chose to practise with it on the screen: reading from paper is slower, so practise with a printout when you can."
                    : "The passage is handed out **on paper** and is **not shown on the screen**. Keep the printout next to your keyboard and type from it.");
            else if (!ui.ShowPassage)
                rules.Add("The passage is **not shown on the screen** while you type.");
            else
                rules.Add("The passage is shown above the typing box" + (ui.PassageScroll ? " and scrolls as you type" : "") + "."
                    + (ui.HighlightCurrentWord ? " The word you are on is highlighted." : ""));

            rules.Add(BackspaceRule(ui.Backspace));
            if (ui.BlockDoubleSpace) rules.Add("Only **one space** is accepted between words: a second space in a row is ignored.");

            // LockSubmit wins over SubmitAtLimit, and SubmitAtLimit with no known limit falls back
            // to the plain submit sentence.
            string submit = ui.LockSubmit
                ? "There is no early submit: the test ends by itself when the time is over."
                : ui.SubmitAtLimit && limitText != null
                    ? "The **Submit** button opens once you have typed " + limitText + "."
                    : "Press **Submit** if you finish before the time is over; otherwise the test ends by itself.";
            // The helper note is added only when the submit line describes a restriction.
            if (helpers && (ui.LockSubmit || ui.SubmitAtLimit)) submit += " With practice helpers on you can submit at any time.";
            rules.Add(submit);

            string qualify = "To qualify you need a net speed of **" + Js.ToJsString(variant.TargetWpm) + " wpm**, worked out over "
                + (variant.SpeedBasis == "taken" ? "the time you actually typed" : "the full test time") + ".";
            // With more than one profile, the first one is named as the category the result is
            // first shown for.
            if (variant.Profiles != null && variant.Profiles.Count > 1)
                qualify += " The result is shown for **" + variant.Profiles[0].Label + "**; you can switch to your own category on the result screen.";
            rules.Add(qualify);

            if (warmupSec.HasValue)
                rules.Add("You can take a **warm-up of " + Duration(warmupSec.Value) + "** first, on another passage. It is not scored or saved.");
            if (helpers)
                rules.Add("**Practice helpers are on:** live speed and word count are shown. The real exam has none of this.");
            return rules;
        }

        /// <summary>
        /// Whole minutes read as a count, with "minute" for exactly one; anything else goes through
        /// Labels.Clock. For example 600 gives "10 minutes", 60 gives "1 minute", and 90 gives
        /// Labels.Clock(90) followed by " minutes".
        /// </summary>
        static string Duration(double seconds)
        {
            // Rounding first means a fractional duration such as 599.6 seconds is treated as 600,
            // which is 10 whole minutes.
            long s = (long)Js.Round(seconds);
            if (s % 60 != 0) return Labels.Clock(s) + " minutes";
            long m = s / 60;
            return m + (m == 1 ? " minute" : " minutes");
        }

        static string KeyboardNote(string keyboard)
        {
            switch (keyboard)
            {
                case "krutidev": return "Kruti Dev keys follow the Remington typewriter: press ि before its letter, as on a Hindi typewriter.";
                case "mangal-remington": return "Remington Gail keys, as on a Hindi typewriter, typing Unicode (Mangal) text: press ि before its letter.";
                case "mangal-inscript": return "Inscript is the Windows Hindi layout: vowels on the left hand, consonants on the right, ि after its letter.";
                // Any keyboard code not listed, including null, gets the general matching note.
                default: return "Capital letters, punctuation and spaces must match the passage.";
            }
        }

        static string BackspaceRule(string code)
        {
            switch (code)
            {
                case "allowed": return "**Backspace** works throughout the test.";
                case "disabled": return "**Backspace is switched off:** a key once pressed cannot be undone.";
                case "current-word": return "**Backspace** works only inside the word you are typing; after the space the word is final.";
                // Any Backspace code not listed, including null, falls to the rule allowing the
                // current word and the one before it.
                default: return "**Backspace** reaches only the word you are typing and the one before it.";
            }
        }
    }
}
