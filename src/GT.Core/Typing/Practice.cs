/*
 * Turns a user's custom practice settings into a runnable one-variant exam. Sanitize reads stored
 * JSON into a PracticeConfig with every value in range. RuleSources lists the published exam
 * variants whose scoring can be copied, and FindSource resolves a config's Rules key against that
 * list. ApplySource and WithKeyboard return edited copies that keep the keyboard's language and
 * the copied variant's language in step. Build then makes an exam with slug "practice" from the
 * config and source, and Query names the random passage to fetch for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GT.Core.Models;
using GT.Core.Text;
using Newtonsoft.Json.Linq;

namespace GT.Core.Typing
{
    /// <summary>Custom practice rules: keyboards, times, limits, rule sources and the practice exam they build.</summary>
    public static class Practice
    {
        /// <summary>
        /// The fixed keyboard catalogue. An id outside it is replaced by qwerty in Build and
        /// Sanitize and refused by WithKeyboard. Its Language field decides the language of
        /// everything built from a config.
        /// </summary>
        private static readonly PracticeKeyboard[] KeyboardList =
        {
            new PracticeKeyboard
            {
                Id = "qwerty", En = "English (QWERTY)", Hi = "अंग्रेज़ी (QWERTY)",
                NoteEn = "SSC, courts, banks and most English tests", NoteHi = "SSC, कोर्ट, बैंक और ज़्यादातर अंग्रेज़ी टेस्ट",
                Language = "english",
            },
            new PracticeKeyboard
            {
                Id = "mangal-inscript", En = "Hindi Mangal (Inscript)", Hi = "हिंदी मंगल (इनस्क्रिप्ट)",
                NoteEn = "SSC, CPCT and most Hindi tests", NoteHi = "SSC, CPCT और ज़्यादातर हिंदी टेस्ट",
                Language = "hindi",
            },
            new PracticeKeyboard
            {
                Id = "krutidev", En = "Hindi Kruti Dev", Hi = "हिंदी कृतिदेव",
                NoteEn = "UP courts, UPSSSC and UP Police", NoteHi = "UP कोर्ट, UPSSSC और UP पुलिस",
                Language = "hindi",
            },
            new PracticeKeyboard
            {
                Id = "mangal-remington", En = "Hindi Mangal (Remington Gail)", Hi = "हिंदी मंगल (रेमिंगटन गेल)",
                NoteEn = "Kruti Dev keys that type Unicode", NoteHi = "कृतिदेव की कुंजियाँ, यूनिकोड में",
                Language = "hindi",
            },
        };

        /// <summary>A rule source key: the exam slug and the variant id.</summary>
        private static readonly Regex SourceKey = new Regex("^[A-Za-z0-9_-]+:[A-Za-z0-9_.-]+$");

        /// <summary>
        /// Exposes the catalogue as a read-only list over the same array, not a copy.
        /// </summary>
        public static IReadOnlyList<PracticeKeyboard> Keyboards => KeyboardList;

        /// <summary>
        /// A new object on each read, so callers may edit it. The target is
        /// DefaultTarget("qwerty"), which is 35, and a Limit of 0 means no input limit.
        /// </summary>
        public static PracticeConfig Default => new PracticeConfig
        {
            Keyboard = "qwerty",
            Rules = "standard",
            Look = "tcs",
            Backspace = "allowed",
            DurationMin = 10,
            TargetWpm = DefaultTarget("qwerty"),
            Limit = 0,
            StopAtLimit = true,
            Highlight = true,
        };

        /// <summary>The offered times, in minutes.</summary>
        public static double[] Durations => new double[] { 1, 2, 5, 10, 15, 30 };

        /// <summary>The offered input limits in keystrokes; 0 is none.</summary>
        public static int[] Limits => new[] { 0, 1000, 1500, 2000, 2500, 3000, 4000 };

        /// <summary>The backspace rules, the same the exam screen offers.</summary>
        public static string[] Backspaces => ScreenOverrides.BackspaceChoices;

        /// <summary>
        /// Maps each backspace code to its English label, for example "current-word" to "Current
        /// word only".
        /// </summary>
        public static Dictionary<string, string> BackspaceLabel => ScreenOverrides.BackspaceChoices.ToDictionary(b => b, ScreenOverrides.BackspaceLabel);

        public static string LanguageOf(string keyboard)
        {
            // An unknown or null id falls back to "english", so a config with a bad keyboard still
            // has a language.
            return KeyboardList.FirstOrDefault(k => k.Id == keyboard)?.Language ?? "english";
        }

        /// <summary>Every exam variant whose marking custom practice can copy.</summary>
        public static List<RuleSource> RuleSources(IEnumerable<Exam> exams)
        {
            var sources = new List<RuleSource>();
            // A null exams list or a null entry yields nothing instead of throwing.
            foreach (var exam in exams ?? Enumerable.Empty<Exam>())
            {
                // Skips the practice exam itself, so a built practice exam is never offered as its
                // own source. Also skips any exam whose Status is set to anything but published; a
                // null Status passes.
                if (exam?.Slug == null || exam.Slug == "practice" || (exam.Status != null && exam.Status != "published")) continue;
                foreach (var v in exam.Variants ?? new List<ExamVariant>())
                {
                    // Only variants with an id, a passage spec and at least one scoring profile
                    // qualify, because Build copies these as they are. A variant with Custom set,
                    // as Build's own variant has, is skipped.
                    if (v?.Id == null || v.Custom != null || v.Passage == null || v.Profiles == null || v.Profiles.Count == 0) continue;
                    // The key is the slug and variant id joined by a colon, the form SourceKey
                    // accepts; for example exam "exam-a" with variant "v1" gives "exam-a:v1".
                    // ShortName falls back to Name.
                    sources.Add(new RuleSource { Key = exam.Slug + ":" + v.Id, Slug = exam.Slug, ShortName = exam.ShortName ?? exam.Name, Variant = v });
                }
            }
            return sources;
        }

        /// <summary>The source a rules key names; null for "standard" or a key no longer in the catalogue.</summary>
        public static RuleSource FindSource(IEnumerable<RuleSource> sources, string key)
        {
            // Standard scoring and a key that is no longer listed both return null, and Build then
            // uses its own standard rules.
            if (key == null || key == "standard" || sources == null) return null;
            return sources.FirstOrDefault(s => s.Key == key);
        }

        /// <summary>The practice exam the settings describe: slug "practice", one variant "custom".</summary>
        public static (Exam Exam, ExamVariant Variant) Build(PracticeConfig config, RuleSource source)
        {
            // A null config builds the defaults.
            var c = config ?? Default;
            var keyboard = KeyboardList.Any(k => k.Id == c.Keyboard) ? c.Keyboard : "qwerty";
            var language = LanguageOf(keyboard);
            // A source whose language differs from the keyboard's is ignored. A keyboard therefore
            // never gets a passage size and scoring meant for the other language.
            if (source != null && source.Variant.Language != language) source = null;

            // The copied exam keeps its own screen; the settings the page shows win over it.
            var screen = source?.Variant.Screen != null ? JObject.FromObject(source.Variant.Screen).ToObject<ScreenRules>() : new ScreenRules();
            screen.Look = c.Look;
            screen.Backspace = c.Backspace;
            screen.HighlightCurrentWord = c.Highlight;
            screen.WordMarks = c.WordMarks;
            screen.BlockDoubleSpace = c.BlockDoubleSpace;
            screen.FullscreenOnStart = c.Fullscreen;
            // SoundDefault is a string on the screen rules, so the bool becomes "on" or "off".
            screen.SoundDefault = c.Sound ? "on" : "off";
            PassageSpec passage;
            if (source != null)
            {
                // With a copied exam, its passage size and unit are kept and only StopAtLimit
                // comes from the page. Its own LockSubmit, SubmitAtLimit and AllowRepeatPassage
                // stay as copied.
                screen.StopAtLimit = c.StopAtLimit;
                passage = new PassageSpec { Size = source.Variant.Passage.Size, Unit = source.Variant.Passage.Unit };
            }
            else
            {
                // Without a source, Limit becomes the input limit in characters. A Limit of 0
                // means no stop, and the passage may repeat; any other limit stops typing there
                // and leaves submitting unlocked.
                screen.StopAtLimit = c.Limit > 0;
                screen.AllowRepeatPassage = c.Limit == 0;
                screen.LockSubmit = false;
                screen.SubmitAtLimit = false;
                // A Size of 0 reads as "no limit" in ResolvedUi.WordsWithinLimit.
                passage = new PassageSpec { Size = c.Limit, Unit = "chars" };
            }

            // Custom gets its own copy of the config, so later edits to the caller's object leave
            // the built variant unchanged. Standard scoring is a single profile labelled Standard.
            // Speed uses the "taken" basis unless the source sets one.
            var variant = new ExamVariant
            {
                Id = "custom",
                Label = source != null ? source.ShortName + " rules" : "Custom",
                Language = language,
                Keyboards = new List<string> { keyboard },
                DurationSec = Js.Round(c.DurationMin * 60),
                TargetWpm = c.TargetWpm,
                Profiles = source != null ? source.Variant.Profiles : new List<ScoringProfile> { new ScoringProfile { Label = "Standard" } },
                Passage = passage,
                SpeedBasis = source?.Variant.SpeedBasis ?? "taken",
                Custom = c.With(_ => { }),
                Screen = screen,
            };
            var exam = new Exam
            {
                Slug = "practice",
                Name = "Custom typing practice",
                ShortName = "Practice",
                Status = "published",
                Category = "practice",
                Variants = new List<ExamVariant> { variant },
            };
            return (exam, variant);
        }

        /// <summary>Another keyboard; on a change of language the copied exam moves to its variant in that language, else to standard.</summary>
        public static PracticeConfig WithKeyboard(PracticeConfig config, string keyboard, List<RuleSource> sources)
        {
            // An id outside the catalogue returns the config unchanged.
            if (!KeyboardList.Any(k => k.Id == keyboard)) return config;
            var language = LanguageOf(keyboard);
            var next = config.With(x => x.Keyboard = keyboard);
            // If the language is the same, only the keyboard changes and the copied rules stay
            // valid.
            if (LanguageOf(config.Keyboard) == language) return next;
            var now = FindSource(sources, config.Rules);
            // Otherwise the code looks for the same exam's variant in the new language. A variant
            // whose Keyboards list includes this keyboard comes first, because true sorts before
            // false in a descending order. For example, moving from "exam-a:v1" to a Hindi
            // keyboard picks exam-a's Hindi variant.
            var twin = now == null ? null : sources.Where(s => s.Slug == now.Slug && s.Variant.Language == language)
                .OrderByDescending(s => s.Variant.Keyboards != null && s.Variant.Keyboards.Contains(keyboard)).FirstOrDefault();
            // ApplySource also copies the twin variant's time, target and screen settings.
            if (twin != null) return ApplySource(next, twin);
            // With no twin variant, the config falls back to standard scoring and the new
            // keyboard's default target: 30 for Hindi, 35 otherwise.
            return next.With(x => { x.Rules = "standard"; x.TargetWpm = DefaultTarget(keyboard); });
        }

        /// <summary>Scores like the exam and copies its time, target and screen settings; null goes back to standard scoring.</summary>
        public static PracticeConfig ApplySource(PracticeConfig config, RuleSource source)
        {
            // Only the Rules key changes; time, target and screen settings stay as the user set
            // them.
            if (source == null) return config.With(x => x.Rules = "standard");
            // The variant's screen with defaults filled in, so a flag the exam leaves unset reads
            // as ResolvedUi's default.
            var ui = ResolvedUi.For(source.Variant);
            return config.With(x =>
            {
                x.Rules = source.Key;
                // The keyboard changes only when its language differs from the variant's. The
                // first choice is a catalogue keyboard of that language listed by the variant,
                // else the first catalogue keyboard of that language. Build then keeps the source
                // instead of dropping it for a language mismatch.
                if (LanguageOf(x.Keyboard) != source.Variant.Language)
                    x.Keyboard = source.Variant.Keyboards?.FirstOrDefault(k => LanguageOf(k) == source.Variant.Language && KeyboardList.Any(b => b.Id == k))
                        ?? KeyboardList.First(k => k.Language == source.Variant.Language).Id;
                // The exam's seconds are clamped to 10..10800 and then turned into minutes. For
                // example, a 14400-second exam gives 180 minutes.
                x.DurationMin = ClampSeconds(source.Variant.DurationSec) / 60;
                // A zero or negative target keeps the user's own. Any other target is clamped to
                // 10..80, the same range Sanitize enforces.
                if (source.Variant.TargetWpm > 0) x.TargetWpm = Math.Min(80, Math.Max(10, source.Variant.TargetWpm));
                x.Look = ui.Look == "tcs" ? "tcs" : "standard";
                // Only values the practice page offers are copied; anything else becomes the
                // standard look or "allowed" backspace.
                x.Backspace = ScreenOverrides.BackspaceChoices.Contains(ui.Backspace) ? ui.Backspace : "allowed";
                x.Highlight = ui.HighlightCurrentWord;
                x.WordMarks = ui.WordMarks;
                x.BlockDoubleSpace = ui.BlockDoubleSpace;
                x.StopAtLimit = ui.StopAtLimit;
            });
        }

        /// <summary>The random passage the settings want: the keyboard's language, at least as long as the copied exam's passage.</summary>
        public static PassageQuery Query(PracticeConfig config, RuleSource source)
        {
            var language = LanguageOf(config.Keyboard);
            var minWords = 0;
            // The source counts only if it matches the keyboard's language and has a passage spec;
            // otherwise minWords stays 0.
            if (source != null && source.Variant.Language == language && source.Variant.Passage != null)
                minWords = source.Variant.Passage.Unit == "words" ? source.Variant.Passage.Size : source.Variant.Passage.Size / 5;
            // The key joins language and minimum, for example "english|400", so equal requests
            // share one key.
            return new PassageQuery { Key = language + "|" + minWords, Language = language, MinWords = minWords };
        }

        public static double DefaultTarget(string keyboard)
        {
            // Hindi keyboards get 30 WPM; every other id, including unknown ones, gets 35.
            return LanguageOf(keyboard) == "hindi" ? 30 : 35;
        }

        public static string FmtDuration(double minutes)
        {
            // Works in whole seconds so fractional minutes display exactly. For example, if the
            // rounded seconds are 150, m is 2 and r is 30, giving "2 minutes 30 seconds". 60 gives
            // "1 minute" and 45 gives "45 seconds".
            var s = (long)Js.Round(minutes * 60);
            if (s < 60) return s + (s == 1 ? " second" : " seconds");
            var m = s / 60;
            var r = s % 60;
            return m + (m == 1 ? " minute" : " minutes") + (r != 0 ? " " + r + (r == 1 ? " second" : " seconds") : "");
        }

        /// <summary>Settings as stored (here or by the website), with every value brought into its allowed range.</summary>
        public static PracticeConfig Sanitize(JToken raw)
        {
            var d = Default;
            // Anything that is not a JSON object gives the defaults.
            if (!(raw is JObject o)) return d;
            // Property names match case-insensitively. A value of the wrong JSON type reads as
            // missing, so a string "10" for durationMin is ignored.
            JToken Get(string name) => o.GetValue(name, StringComparison.OrdinalIgnoreCase);
            string Text(string name) => Get(name)?.Type == JTokenType.String ? (string)Get(name) : null;
            double? Number(string name)
            {
                var t = Get(name);
                if (t == null || (t.Type != JTokenType.Integer && t.Type != JTokenType.Float)) return null;
                var v = (double)t;
                // Only JSON integers and floats count, and NaN or infinite values are rejected.
                return double.IsNaN(v) || double.IsInfinity(v) ? (double?)null : v;
            }
            bool Flag(string name, bool fallback) => Get(name)?.Type == JTokenType.Boolean ? (bool)Get(name) : fallback;

            var keyboard = Text("keyboard");
            // The keyboard is resolved first because the default target depends on it.
            if (!KeyboardList.Any(k => k.Id == keyboard)) keyboard = d.Keyboard;
            var rules = Text("rules");
            var backspace = Text("backspace");
            var look = Text("look");
            var limit = Number("limit");
            var minutes = Number("durationMin");
            var target = Number("targetWpm");
            // Rules must have the slug:variant form but is not checked against the catalogue here;
            // FindSource later returns null for a stale key. Limit must be a whole number listed
            // in Limits: 1500 passes, while 1200 or 1500.5 become 0. A missing target uses the
            // resolved keyboard's default, and other targets are clamped to 10..80. Minutes go
            // through ClampSeconds, so anything above 180 comes back as 180.
            return new PracticeConfig
            {
                Keyboard = keyboard,
                Rules = rules != null && SourceKey.IsMatch(rules) ? rules : "standard",
                Look = look == "tcs" || look == "standard" ? look : d.Look,
                Backspace = ScreenOverrides.BackspaceChoices.Contains(backspace) ? backspace : d.Backspace,
                DurationMin = minutes == null ? d.DurationMin : ClampSeconds(minutes.Value * 60) / 60,
                TargetWpm = target == null ? DefaultTarget(keyboard) : Math.Min(80, Math.Max(10, target.Value)),
                Limit = limit != null && Limits.Contains((int)limit.Value) && limit.Value == Math.Floor(limit.Value) ? (int)limit.Value : d.Limit,
                OsInscript = Flag("osInscript", d.OsInscript),
                Helpers = Flag("helpers", d.Helpers),
                StopAtLimit = Flag("stopAtLimit", d.StopAtLimit),
                Highlight = Flag("highlight", d.Highlight),
                WordMarks = Flag("wordMarks", d.WordMarks),
                BlockDoubleSpace = Flag("blockDoubleSpace", d.BlockDoubleSpace),
                Sound = Flag("sound", d.Sound),
                Fullscreen = Flag("fullscreen", d.Fullscreen),
            };
        }

        /// <summary>Whole seconds from 10 seconds to 3 hours.</summary>
        private static double ClampSeconds(double seconds) => Math.Min(10800, Math.Max(10, Js.Round(seconds)));
    }
}
