/*
 * Coordinates one exam attempt. It settles the keyboard and passage, builds the options each run
 * starts with, and hands the main window the instruction view, then the typing screen, then either
 * the result view or a caller-supplied finish handler. RunOptions holds per-run settings and is
 * copied with With before any change, so the options kept in _run for retries and for the real
 * test after a warm-up are not altered in place. Saved unfinished tests come from Store and are
 * discarded once they no longer fit the variant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GT.Core.Models;
using GT.Core.Typing;
using static GT.Windows.Services;

namespace GT.Windows.Views
{
    public sealed class RunOptions
    {
        public string Keyboard;
        public bool OsInscript;
        public bool Helpers;
        public bool Warmup;
        public SessionState Resume;
        public string Paper;
        /// <summary>
        /// MemberwiseClone makes a shallow copy, so reference fields such as Resume are shared with
        /// the source until the change replaces them.
        /// </summary>
        public RunOptions With(Action<RunOptions> change) { var next = (RunOptions)MemberwiseClone(); change(next); return next; }
    }

    // Runs one exam: instruction page, the typing screen, warm-up, resume, then the result.
    public sealed class ExamRunner
    {
        public readonly Exam Exam;
        public readonly ExamVariant Variant;
        public readonly ResolvedUi Ui;
        public readonly Tuple<double, Passage> Warmup;

        public string Keyboard;
        public Passage Passage;
        public string PaperWay;

        private RunOptions _run;     // kept so a retry repeats it
        public RunOptions Preset;    // when set, runs start with these options

        public Action OnBack;                                   // "Back to instructions"
        public Action<RawAttempt, List<RuleChange>, string> OnFinished;

        public ExamRunner(Exam exam, ExamVariant variant, string keyboard, Passage passage)
        {
            Exam = exam; Variant = variant; Ui = ResolvedUi.For(variant); Warmup = WarmupRules.For(variant);
            // The requested keyboard is kept only if the variant offers it; otherwise the
            // variant's first keyboard is used, or qwerty when the variant lists none.
            Keyboard = variant.Keyboards.Contains(keyboard) ? keyboard : variant.Keyboards.FirstOrDefault() ?? "qwerty";
            Passage = passage;
        }

        /// <summary>
        /// A preset is copied, so per-run changes never reach Preset. Without one, options come
        /// from the stored preferences, and Paper is set only when the resolved UI is in paper
        /// mode.
        /// </summary>
        RunOptions Base() => Preset != null ? Preset.With(_ => { })
            : new RunOptions { Keyboard = Keyboard, OsInscript = Store.Prefs.OsInscript, Helpers = Store.Prefs.Helpers, Paper = Ui.PaperMode ? PaperWay : null };

        public UnfinishedTest Unfinished()
        {
            var t = Store.GetUnfinished(Exam.Slug, Variant.Id);
            if (t == null) return null;
            // A saved test that no longer fits the variant is of no use, so clear it.
            if (t.DurationSec != Variant.DurationSec || !Variant.Keyboards.Contains(t.Keyboard) || t.Passage?.Language != Variant.Language)
            {
                Store.ClearUnfinished(Exam.Slug, Variant.Id);
                return null;
            }
            return t;
        }

        public void ShowInstructions() => MainWindow.Current.EnterExam(new InstructionView(this));

        void Begin(RunOptions r, Passage p = null)
        {
            _run = r;
            // A warm-up uses the variant's warm-up passage when one exists; otherwise the explicit
            // passage is used, falling back to the current one.
            var passage = r.Warmup && Warmup != null ? Warmup.Item2 : (p ?? Passage);
            MainWindow.Current.EnterExam(new TypingScreenView(this, passage, r));
        }

        public void Start() => Begin(Base());
        public void StartWarmup() => Begin(Base().With(r => r.Warmup = true));
        /// <summary>
        /// Copies _run, so some Begin must have run first; clearing Warmup and Resume starts the
        /// real test fresh with the same keyboard and settings.
        /// </summary>
        public void StartActualTest() => Begin(_run.With(r => { r.Warmup = false; r.Resume = null; }));
        public void ResumeSaved(UnfinishedTest t)
        {
            Passage = t.Passage;
            Begin(new RunOptions
            {
                Keyboard = t.Keyboard,
                OsInscript = t.OsInscript,
                Helpers = t.Helpers,
                Resume = t.State,
                Paper = Ui.PaperMode ? (t.PaperOnScreen == true ? "screen" : "print") : null,
            }, t.Passage);
        }
        /// <summary>
        /// Falls back to Base when nothing has run yet, and always starts fresh rather than
        /// resuming or warming up.
        /// </summary>
        public void Retry() => Begin((_run ?? Base()).With(r => { r.Resume = null; r.Warmup = false; }));

        public void BackToInstructions()
        {
            // With a back handler, the exam screen is left and control passes to the caller;
            // otherwise the instruction view is shown again.
            if (OnBack != null) { MainWindow.Current.LeaveExam(); OnBack(); return; }
            ShowInstructions();
        }

        public void Exit()
        {
            MainWindow.Current.LeaveExam();
            MainWindow.Current.Show(new ExamView(Exam));
        }

        public void Finished(RawAttempt raw, List<RuleChange> rules)
        {
            MainWindow.Current.LeaveExam();
            // Reports the keyboard of the last run, falling back to the runner's own keyboard.
            if (OnFinished != null) { OnFinished(raw, rules, _run?.Keyboard ?? Keyboard); return; }
            MainWindow.Current.Show(new ResultView(this, raw, rules, _run?.Keyboard ?? Keyboard));
        }

        // Another passage from the same exam, then back to the instructions.
        public async Task NextPassage()
        {
            var all = await Api.PassagesFor(Exam.Slug, Variant);
            // Excludes passages that match the current one by key and those that share its title.
            // When none remain, the first listed passage is used, which may be the current one.
            var others = all.Where(p => p.Key != Passage.Key && p.Title != Passage.Title).ToList();
            var pick = others.Count > 0 ? others[new Random().Next(others.Count)] : all.FirstOrDefault();
            var full = pick != null ? await Api.Passage(pick.Id ?? pick.Slug) : null;
            // The passage is replaced, and PaperWay reset, only when the full passage loads with
            // text; either way the instruction view follows.
            if (full != null && !string.IsNullOrEmpty(full.Text)) { Passage = full; PaperWay = null; }
            ShowInstructions();
        }
    }
}
