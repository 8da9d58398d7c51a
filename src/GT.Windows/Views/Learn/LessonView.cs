/*
 * Runs one typing lesson as a full-screen overlay. Open decides what kind of lesson an id names
 * (intro, regular, timed, placement or weak keys) and builds a LessonView from lines it already
 * has, or from lines it fetches while a waiting panel is on screen. The view moves through the
 * phases "tip", "type" and "done", held in _phase. Every state change updates fields and then
 * calls Render, which rebuilds the header and swaps the body for the current phase. Keystrokes go
 * from OnKey to Press, which moves a line/unit/key cursor over the TextUnit lists built by
 * SetLines, logs a Press for each keystroke, and calls Finish after the last key. Finish scores
 * the log, writes the record, placement and certificate to Store, and builds the Outcome that the
 * result screens read; three DispatcherTimers drive the hint reveal, the wrong-key flash and the
 * countdown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GT.Core.Learn;
using GT.Core.Text;
using GT.Core.Typing;

namespace GT.Windows.Views.Learn
{
    // The lesson screen: the tip card, the typing turn and the result.
    // Render() rebuilds the body from fields, and keyboard input is read
    // from PreviewKeyDown rather than from a focused control.
    public class LessonView : UserControl
    {
        private readonly Course _c;
        private readonly Lesson _lesson;
        /// <summary>
        /// Route of the following lesson, or null; when null, the result screen has no Next button
        /// and Enter restarts the lesson.
        /// </summary>
        private readonly string _next;
        private readonly string _map;
        private readonly string _weakHref;
        /// <summary>
        /// Key under which the attempt is stored and under which the previous best and stars are
        /// looked up; the value "placement" switches Finish to placement scoring.
        /// </summary>
        private readonly string _recordAs;

        // English or Hindi text, by the course's instruction language.
        private Func<string, string, string> t;

        /// <summary>
        /// With null lines the view shows a waiting panel until SetLines is called; nothing can
        /// start before then, because the tip screen's Space and DevStart both check _units.
        /// </summary>
        public LessonView(Course c, Lesson lesson, List<string> lines, string nextHref, string recordAs)
        {
            _c = c;
            _lesson = lesson;
            _next = nextHref;
            _map = "/learn/" + c.Id;
            _weakHref = "/learn/" + c.Id + "/weak";
            _recordAs = recordAs;
            t = LearnWidgets.TFor(c);
            Background = Ui.B("Bg");
            // PreviewKeyDown only reaches this control while focus sits inside it, so it is made
            // focusable for the Keyboard.Focus(this) calls; the focus rectangle is hidden.
            Focusable = true;
            FocusVisualStyle = null;
            // Row 0 (Auto) holds the header border and row 1 takes the rest for the scrolling
            // body.
            _root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _root.RowDefinitions.Add(new RowDefinition());
            _root.Children.Add(new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 2),
                BorderBrush = Ui.B("Line"), Background = Ui.B("Bg"), Child = _top,
            });
            ScrollViewer scroll = Ui.Scroll(_body);
            scroll.SetValue(Grid.RowProperty, 1);
            _root.Children.Add(scroll);
            // The pause layer spans both rows and is added last, so when visible it covers the
            // header and the body; it starts collapsed and Pause shows it.
            _pauseLayer.SetValue(Grid.RowSpanProperty, 2);
            _pauseLayer.Visibility = System.Windows.Visibility.Collapsed;
            _root.Children.Add(_pauseLayer);
            Content = _root;

            // Press restarts this timer on every keystroke, so it fires only after RevealMs
            // without input; _reveal then makes Typing show the board and the finger hint, and
            // _helping marks the following presses as helped.
            _revealTimer.Tick += delegate
            {
                _revealTimer.Stop();
                _reveal = true;
                Render();
            };
            // Clears the red wrong-key highlight 250 ms after the most recent miss.
            _wrongTimer.Tick += delegate
            {
                _wrongTimer.Stop();
                _wrongKey = null;
                Render();
            };
            // _tick is only started by Reset, and only for timed lessons; it fires every 250 ms.
            _tick.Tick += delegate { TickClock(); };

            PreviewKeyDown += OnKey;
            // All three timers are stopped when the view leaves the tree, so a late tick doesn't
            // rebuild a view that is no longer shown.
            Unloaded += delegate { _revealTimer.Stop(); _wrongTimer.Stop(); _tick.Stop(); };

            if (lines != null) SetLines(lines);
            else
            {
                // Render would stop after the header anyway while _units is null, so only the
                // header is built and the body gets the waiting panel directly.
                BuildTop();
                StackPanel wait = new StackPanel
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(16, 64, 16, 64),
                };
                wait.Children.Add(Ui.Pingu("camera", 100));
                wait.Children.Add(P.M(P.Center(Ui.Text(
                    lesson.Source == "passage"
                        ? t("Finding a passage for you…", "आपके लिए पैराग्राफ ढूंढ रहे हैं…")
                        : t("Getting your words ready…", "शब्द तैयार हो रहे हैं…"),
                    16, FontWeights.Black, "InkStrong", true)), 0, 12, 0, 0));
                _body.Content = wait;
            }
        }

        /// <summary>
        /// Snapshot of one finished attempt that the result screens read. PrevBest and PrevStars
        /// are taken from the store before this attempt is recorded, and Placement is non-null only
        /// for placement runs, where it selects PlacementResult.
        /// </summary>
        public class Outcome
        {
            public LessonResult Result;
            public bool Passed;
            public int Stars;
            public double Xp;
            public double[] PrevBest;
            public int PrevStars;
            public LearnPath.Placement Placement;
        }

        /// <summary>
        /// Template for the weak-keys lesson; Open calls With("weak") on it and sets Keys on the
        /// lesson that call returns.
        /// </summary>
        private static readonly Lesson Weak = new Lesson
        {
            Id = "weak",
            Kind = "keys",
            Title = new[] { "Weak keys practice", "कमज़ोर बटनों का अभ्यास" },
            Tip = new[]
            {
                "These are the keys you miss or look for the most. Slow and right.",
                "ये वे बटन हैं जिनमें आप सबसे ज़्यादा गलती करते हैं या रुकते हैं। धीरे और सही।",
            },
        };

        /// <summary>
        /// Routes a lesson id: "weak" and "placement" skip the course lookup, an intro goes to the
        /// intro screen, found lessons open as overlays, and any other id ends on the course map.
        /// </summary>
        public static async Task Open(Course c, string lessonId)
        {
            MainWindow w = MainWindow.Current;
            LessonRef ref_ = lessonId == "weak" || lessonId == "placement" ? null : Courses.FindLesson(c, lessonId);

            // The intro lesson opens the intro screen, leading on to the first lesson of unit 1.
            if (ref_?.Lesson.Kind == "intro")
            {
                // The intro screen's continue route points at the first lesson of Units[1].
                w.ShowOverlay(new IntroView(c, "/learn/" + c.Id + "/" + c.Units[1].Lessons[0].Id));
                return;
            }

            if (ref_ != null)
            {
                // Builds the Next route only when the course lists a following lesson.
                string next = ref_.Next != null ? "/learn/" + c.Id + "/" + ref_.Next.Id : null;
                // Lines with an empty seed; only the untimed path below uses them.
                List<string> lines = Courses.LessonLines(c, ref_.Lesson, "");
                if (ref_.Lesson.TimeSec != null)
                {
                    // Timed: show, and compose the words once we know what to use.
                    var view = new LessonView(c, ref_.Lesson, null, next, ref_.Lesson.Id);
                    w.ShowOverlay(view);
                    string seed = "/" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    // Passage lessons try PassageLines first and fall back to the seeded course
                    // lines when it returns null.
                    view.SetLines(ref_.Lesson.Source == "passage"
                        ? await PassageLines(c, ref_.Lesson) ?? Courses.LessonLines(c, ref_.Lesson, seed)
                        : Courses.LessonLines(c, ref_.Lesson, seed));
                    return;
                }
                w.ShowOverlay(new LessonView(c, ref_.Lesson, lines, next, ref_.Lesson.Id));
                return;
            }
            if (lessonId == "placement")
            {
                // Placement has no Next route and records under "placement", which makes Finish
                // place the learner instead of awarding stars.
                w.ShowOverlay(new LessonView(
                    c, LearnPath.PlacementLesson(), LearnPath.PlacementLines(c), null, "placement"));
                return;
            }
            if (lessonId == "weak")
            {
                CourseState s;
                Store.Learn.Courses.TryGetValue(c.Id, out s);
                // Asks Metrics for 5 weak keys from the stored per-key stats (an empty map when
                // the course has no state), keeps those with Weakness of at least 6, and takes at
                // most 4 ids in the order returned.
                List<string> keys = Metrics.WeakKeys(
                    s?.Keys ?? new Dictionary<string, double[]>(), 5)
                    .Where(k => k.Weakness >= 6).Take(4).Select(k => k.Id).ToList();
                List<string> lines = null;
                if (keys.Count > 0)
                {
                    // The practice pool holds the keys of lessons with at least one star, plus the
                    // chosen weak keys, so each weak key is in the pool even if its lesson has no
                    // stars yet.
                    var pool = new HashSet<string>(Courses.KeysOfPassed(
                        c, id => s != null && s.Stars.TryGetValue(id, out int st) && st >= 1));
                    foreach (string k in keys) pool.Add(k);
                    long nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    lines = Courses.WeakLines(c, keys, pool, $"{c.Id}/weak/{(int)nowMs >> 16}");
                }
                // No qualifying keys, or no lines built from them, shows NotEnoughView as a page
                // instead of opening a lesson.
                if (lines == null || lines.Count == 0)
                {
                    // Not enough data yet: explain, never a broken lesson.
                    w.Show(new NotEnoughView(c));
                    return;
                }
                // Keys is set on the copy returned by With, so the tip card shows the chosen weak
                // keys.
                Lesson wl = Weak.With("weak");
                wl.Keys = keys;
                w.ShowOverlay(new LessonView(c, wl, lines, null, "weak"));
                return;
            }
            w.Show(new CourseMapView(c));
        }

        /// <summary>
        /// Gathers random passages until their word count reaches WordsNeeded, then wraps them into
        /// lines of width 44; null tells the caller to fall back to generated lines.
        /// </summary>
        private static async Task<List<string>> PassageLines(Course c, Lesson lesson)
        {
            double need = LearnPath.WordsNeeded(lesson);
            var parts = new List<string>();
            int words = 0;
            var seen = new HashSet<string>();
            try
            {
                // At most 8 requests. For example, with 120 words needed and usable passages of 70
                // and 60 words, the loop stops after the second one, at 130.
                for (int tries = 0; tries < 8 && words < need; tries++)
                {
                    var p = await Services.Api.RandomPassage(
                        new PassageQuery { Language = c.Language, MinWords = lesson.MinWords ?? 0 },
                        null, default);
                    // A missing passage or one without an id ends the search and keeps what was
                    // gathered so far.
                    if (p == null || string.IsNullOrEmpty(p.Id)) break;
                    // Repeats and passages with a Credit are skipped, and a skip still uses up one
                    // of the 8 tries.
                    if (seen.Contains(p.Id) || !string.IsNullOrEmpty(p.Credit)) continue;
                    seen.Add(p.Id);
                    // Passages that TypeablePassage rejects (null) add nothing and count no words.
                    string text = LearnPath.TypeablePassage(c, p.Text);
                    if (text != null)
                    {
                        parts.Add(text);
                        // Words are counted by splitting on single spaces.
                        words += text.Split(' ').Length;
                    }
                }
            }
            catch (Exception) { }
            // Any exception from the requests ends the loop above and falls through to here with
            // the parts gathered so far.
            return parts.Count > 0 ? Courses.WrapText(parts, 44) : null;
        }

        /// <summary>
        /// Blind comes from the lesson; in a blind test (NoHints) Press never starts the reveal
        /// timer, so no hint ever appears.
        /// </summary>
        private bool Blind { get { return _lesson.Blind; } }
        private bool NoHints { get { return Blind && _lesson.Kind == "test"; } }
        /// <summary>
        /// Milliseconds since this view was constructed; press times, pauses and the countdown are
        /// all measured on this one stopwatch.
        /// </summary>
        private double Now { get { return _clock.Elapsed.TotalMilliseconds; } }

        /// <summary>
        /// Display settings are loaded once per view; Toggle and ToggleLang change this object and
        /// save it back.
        /// </summary>
        private Store.LearnUi _ui = Store.GetLearnUi();

        /// <summary>
        /// The phase is "tip", then "type", then "done"; OnKey, Press, TickClock and Render all
        /// branch on it.
        /// </summary>
        private string _phase = "tip";
        private bool _paused;
        private readonly List<Press> _presses = new List<Press>();
        private bool _reveal;
        private bool _caps;
        private bool _ended;
        private string _wrongKey;
        /// <summary>
        /// _line, _unit and _key form the cursor: line index, unit within the line, and key step
        /// within the unit.
        /// </summary>
        private int _line;
        private int _unit;
        private int _key;
        /// <summary>
        /// Count of key steps completed, the numerator of the untimed progress bar.
        /// </summary>
        private int _done;
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        /// <summary>
        /// Stopwatch time of the first press; null until then, so the clock starts at the first
        /// key, not at Start.
        /// </summary>
        private double? _start;
        private double? _pausedAt;
        /// <summary>
        /// Total paused milliseconds after the first press, subtracted from press times and from
        /// the countdown.
        /// </summary>
        private double _offset;
        /// <summary>
        /// Whole seconds left in a timed lesson, as shown in the header; null until TickClock sets
        /// it.
        /// </summary>
        private int? _left;
        /// <summary>
        /// Whether hints were on screen at the last Typing render; Press copies it into each Press
        /// entry.
        /// </summary>
        private bool _helping;
        /// <summary>
        /// RevealMs is a const, so it can be used in this field initializer even though it is
        /// declared further down.
        /// </summary>
        private readonly DispatcherTimer _revealTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(RevealMs) };
        private readonly DispatcherTimer _wrongTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        private readonly DispatcherTimer _tick = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };

        private readonly Grid _root = new Grid();
        private readonly Grid _top = new Grid();
        private readonly System.Windows.Controls.ContentControl _body = new System.Windows.Controls.ContentControl();
        private readonly Grid _pauseLayer = new Grid();
        private Outcome _outcome;
        /// <summary>
        /// Time the result screen appeared; OnKey ignores Enter for 400 ms after it.
        /// </summary>
        private DateTime _resultShownAt;
        private const int RevealMs = 1500;

        public void SetLines(List<string> lines)
        {
            // Each line is split into TextUnits for the course keyboard, with the "onePress" pool
            // flag passed through, and a null split becomes an empty list.
            _lines = lines;
            _units = lines.Select(l => LearnKeys.LineUnits(_c.Keyboard, l, _lesson.Pool == "onePress")
                                       ?? new List<TextUnit>()).ToList();
            // Total key steps over all units, the denominator of the progress bar; a unit of Shift
            // plus a letter counts 2.
            _totalKeys = _units.Sum(l => l.Sum(u => u.Keys.Count));
            // The phase is still "tip" here, so this render replaces the waiting panel with the
            // tip card.
            Render();
        }

        private List<string> _lines;
        private List<List<TextUnit>> _units;
        private int _totalKeys;

        /// <summary>
        /// Starts a new attempt from the first key: clears the cursor, the press log, the timing,
        /// the countdown and the outcome. _ended is cleared so Finish can run again. _paused is not
        /// touched, so the pause screen's Start again clears it first.
        /// </summary>
        private void Reset()
        {
            _line = _unit = _key = _done = 0;
            _presses.Clear();
            _start = null;
            _offset = 0;
            _outcome = null;
            _reveal = false;
            _left = null;
            _ended = false;
            _phase = "type";
            // The countdown is restarted only for timed lessons; _left stays null until the first
            // tick.
            if (_lesson.TimeSec != null) _tick.Start();
            Render();
            // Focus is taken back so the following keys reach OnKey after a button click.
            Keyboard.Focus(this);
        }

        private void StartLesson() { Reset(); }

        private void Finish()
        {
            // Both the last key (Press) and the countdown (TickClock) call Finish; the guard keeps
            // one attempt from being recorded twice.
            if (_ended) return;
            _ended = true;
            _revealTimer.Stop();
            _tick.Stop();
            // Results come only from the press log; the cursor position is not used.
            LessonResult r = Metrics.Analyze(_presses);
            bool test = _lesson.Kind == "test";
            var rule = Courses.PassRule(_lesson);
            bool placement = _recordAs == "placement";
            LearnPath.Placement pl =
                placement ? LearnPath.PlaceFor(_c, r.Wpm, r.Accuracy) : null;
            // Placement passes when PlaceFor found a checkpoint; other lessons pass with accuracy
            // of at least rule.Item1 and WPM of at least rule.Item2.
            bool passed = placement ? pl.Checkpoint != null
                : r.Accuracy >= rule.Item1 && r.Wpm >= rule.Item2;
            // No stars for a fail or for placement; a passed test gets at least 1 even when
            // Metrics.Stars gives 0.
            int stars = passed && !placement
                ? Math.Max(test ? 1 : 0, Metrics.Stars(r.Accuracy, r.Unaided))
                : 0;
            // XP: placement 10; a passed test 30; a passed lesson 10 plus 5 per star (2 stars
            // gives 20); any fail 5.
            double xp = placement ? 10 : passed ? (test ? 30 : 10 + stars * 5) : 5;

            CourseState s;
            Store.Learn.Courses.TryGetValue(_c.Id, out s);
            // Read before RecordLesson below, so the result screen compares against the earlier
            // attempt, not against this one.
            double[] prevBest = s != null && s.Best.TryGetValue(_recordAs, out var b) ? b : null;
            int prevStars = s != null && s.Stars.TryGetValue(_recordAs, out var z) ? z : 0;

            Store.RecordLesson(new LessonRecord
            {
                Course = _c.Id, Lesson = _recordAs, Stars = stars,
                Wpm = r.Wpm, Accuracy = r.Accuracy, Xp = xp, Keys = r.Keys,
            });
            // A placement that reached a checkpoint records where the learner starts.
            if (pl?.Checkpoint != null) Store.RecordPlacement(_c.Id, pl.Checkpoint);
            if (_lesson.Final && passed)
            {
                // A Pro final marks its certificate and its credential id as Pro.
                bool pro = _lesson.Pro;
                // Credential id: "GT-", the first two letters of the course id in capitals, "-PRO"
                // for a Pro final, then "-" and the current Unix milliseconds in base 36, in
                // capitals; the course id needs at least two characters for Substring.
                string cid = "GT-" + _c.Id.Substring(0, 2).ToUpperInvariant() + (pro ? "-PRO" : "")
                    + "-" + OwnText.Base36(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()).ToUpperInvariant();
                Store.RecordCertificate(_c.Id, new Certificate
                {
                    Id = cid,
                    Date = Progress.Iso(DateTimeOffset.UtcNow).Substring(0, 10),
                    Wpm = r.Wpm, Acc = r.Accuracy,
                    Name = Services.CandidateName,
                }, pro ? "pro" : "cert");
            }
            _outcome = new Outcome
            {
                Result = r, Passed = passed, Stars = stars, Xp = xp,
                PrevBest = prevBest, PrevStars = prevStars, Placement = pl,
            };
            _phase = "done";
            // Stamped before Render so OnKey's 400 ms guard counts from the moment the result is
            // drawn.
            _resultShownAt = DateTime.UtcNow;
            Render();
            // Confetti for a passed test, or for a 3-star pass.
            if (passed && (stars == 3 || test)) Confetti.Play(_lesson.Final);
            if (_ui.Sound)
            {
                LearnWidgets.Beep(660, 0.12, 0.04);
                // A two-note chime: 660 Hz now, then 880 Hz from a one-shot timer 120 ms later.
                var chime = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(120) };
                chime.Tick += delegate { chime.Stop(); LearnWidgets.Beep(880, 0.18, 0.04); };
                chime.Start();
            }
        }

        // MARK: - Input

        private (TextUnit Unit, KeyStep Step)? Current()
        {
            // Null before SetLines and after the cursor has passed the last unit of the last line,
            // which makes Press ignore keys once the text is done.
            if (_units == null || _line >= _units.Count || _unit >= _units[_line].Count) return null;
            TextUnit u = _units[_line][_unit];
            return (u, u.Keys[_key]);
        }

        // Digit keys are looked up in the course's own layout first.
        private string PressedKeyId(string code, System.Windows.Input.Key key, bool shift)
        {
            // Unshifted digit-row keys are resolved through KeyFor with "hindi" for the
            // mangal-inscript layout and "english" otherwise; when KeyFor gives nothing, the id is
            // built from the physical code and the shift state.
            if (!shift && key >= System.Windows.Input.Key.D0 && key <= System.Windows.Input.Key.D9)
            {
                var digitKey = LearnKeys.KeyFor((key - System.Windows.Input.Key.D0).ToString(),
                    _c.Keyboard == "mangal-inscript" ? "hindi" : "english");
                if (digitKey != null) return LearnKeys.KeyId(digitKey.Value.Item1, digitKey.Value.Item2);
            }
            return LearnKeys.KeyId(code, shift);
        }

        /// <summary>
        /// Routes one keydown by phase: the result screen takes Enter, the tip screen takes Space
        /// or Enter, and the typing turn takes everything else except bare modifiers.
        /// </summary>
        private void OnKey(object sender, KeyEventArgs e)
        {
            ModifierKeys mods = Keyboard.Modifiers;
            // With Alt involved, WPF reports Key.System and puts the real key in SystemKey.
            var key = e.Key == System.Windows.Input.Key.System ? e.SystemKey : e.Key;
            if (_phase == "done")
            {
                // Enter continues only without Ctrl, only 400 ms or more after the result
                // appeared, and never on a placement result, which has only buttons.
                if (key == System.Windows.Input.Key.Return && !mods.HasFlag(ModifierKeys.Control)
                    && (DateTime.UtcNow - _resultShownAt).TotalMilliseconds > 400
                    && _outcome?.Placement == null)
                {
                    e.Handled = true;
                    // A pass with a following lesson goes on; otherwise Enter starts the same
                    // lesson again.
                    if (_outcome.Passed && _next != null) Nav.Go(_next);
                    else Reset();
                }
                return;
            }
            // Chords with Alt, Ctrl or Windows are left unhandled and pass on to the rest of the
            // window.
            if (mods.HasFlag(ModifierKeys.Alt) || mods.HasFlag(ModifierKeys.Control)
                || mods.HasFlag(ModifierKeys.Windows)) return;

            if (_phase == "tip")
            {
                if (key == System.Windows.Input.Key.Space || key == System.Windows.Input.Key.Return)
                {
                    e.Handled = true;
                    // Space does nothing while lines are still being fetched.
                    if (_units != null) StartLesson();
                }
                return;
            }
            // While paused, keys are not handled here, so Enter and Space reach the focused
            // Continue button.
            if (_phase != "type" || _paused) return;

            if (key == System.Windows.Input.Key.Escape)
            {
                e.Handled = true;
                Pause();
                return;
            }
            // Bare modifiers carry no keystroke; swallowing (or propagating) them is idle.
            if (key == System.Windows.Input.Key.LeftShift || key == System.Windows.Input.Key.RightShift
                || key == System.Windows.Input.Key.LeftCtrl || key == System.Windows.Input.Key.RightCtrl
                || key == System.Windows.Input.Key.LeftAlt || key == System.Windows.Input.Key.RightAlt
                || key == System.Windows.Input.Key.LWin || key == System.Windows.Input.Key.RWin
                || key == System.Windows.Input.Key.Capital || key == System.Windows.Input.Key.Tab)
                return;
            // Every other key is marked handled so it doesn't scroll or activate anything behind
            // the lesson.
            e.Handled = true;
            // Backspace is swallowed: there is no correcting, and a miss stays in the log.
            if (key == System.Windows.Input.Key.Back) return;
            // The key id uses the last physical code recorded by the main window, and Caps Lock's
            // toggle state is passed so Typing can warn about it.
            Press(PressedKeyId(MainWindow.Current.Keys.LastCode, key, mods.HasFlag(ModifierKeys.Shift)),
                Keyboard.IsKeyToggled(System.Windows.Input.Key.Capital), key);
        }

        // What the learner typed: the key's id (shift encoded as a "+" suffix,
        // other modifiers unhandled ids), and whether Caps Lock was on.
        public void Press(string got, bool caps = false, System.Windows.Input.Key key = System.Windows.Input.Key.None)
        {
            // Called from OnKey, and also public so the key id can be fed in directly; nothing
            // happens outside a live, unpaused typing turn.
            if (_phase != "type" || _paused) return;
            _caps = caps;
            var cur = Current();
            if (cur == null) return;
            double now = Now;
            // The first press sets the start, so its T is 0 and paused time before it is never
            // counted.
            if (_start == null) _start = now;
            // A shortcut fires ControlLeft then the letter: count its steps, and
            // remember the whole chord for the command keyboard to light up.
            int steps = got == cur.Value.Step.Id ? 1
                : LearnKeys.ShortcutSteps(_c.Keyboard, got, cur.Value.Unit.Keys, _key);
            _presses.Add(new Press
            {
                Want = steps > 1 ? got : cur.Value.Step.Id,
                Got = got,
                T = Js.Round(now - _start.Value - _offset),
                Help = _helping ? true : (bool?)null,
            });
            // Each press restarts the idle timer for the hint reveal.
            _revealTimer.Stop();
            if (!NoHints) _revealTimer.Start();

            if (steps > 0)
            {
                // A correct press hides a hint that was revealed.
                _reveal = false;
                _done += steps;
                _key += steps;
                // Advancing: in a 2-key unit with _key at 1, a correct press makes _key 2, which
                // moves to the next unit; past the last unit it moves to the next line, and past
                // the last line the attempt ends.
                if (_key >= cur.Value.Unit.Keys.Count)
                {
                    _key = 0;
                    _unit++;
                    if (_unit >= _units[_line].Count)
                    {
                        _unit = 0;
                        _line++;
                        if (_line >= _units.Count)
                        {
                            _revealTimer.Stop();
                            Finish();
                            return;
                        }
                    }
                }
                Render();
            }
            else
            {
                // The trailing "+" shift marker is removed so the board highlights the base key;
                // the cursor stays put.
                string k = got.TrimEnd('+');
                _wrongKey = k;
                // Stopping and restarting makes the red flash last 250 ms from the latest miss.
                _wrongTimer.Stop();
                _wrongTimer.Start();
                if (_ui.Sound) LearnWidgets.Beep(190, 0.09, 0.05);
                Render();
            }
        }

        // MARK: - Test hooks

        // The key the learner is meant to press, or null outside a live typing turn.
        public string WantedKey
        {
            get
            {
                // Null on the tip and result screens, and once the cursor is past the end.
                if (_phase != "type") return null;
                var cur = Current();
                return cur?.Step.Id;
            }
        }

        // "tip", "type", or "done".
        public string Phase { get { return _phase; } }

        // Skips the tip screen and starts the lesson.
        public void DevStart()
        {
            // Does what Space does on the tip screen, under the same conditions.
            if (_phase == "tip" && _units != null) StartLesson();
        }

        /// <summary>
        /// Runs every 250 ms during a timed lesson and keeps _left and the header in step with the
        /// clock.
        /// </summary>
        private void TickClock()
        {
            double? total = _lesson.TimeSec;
            if (_phase != "type" || total == null) return;
            int? before = _left;
            // Before the first key the full time is shown, since the clock has not started.
            if (_start == null) _left = (int)total.Value;
            else
            {
                // While paused, _left is not changed, so the shown time stays put.
                if (_paused) return;
                // Seconds left = limit − (now − first press − paused) / 1000.
                double left = total.Value - (Now - _start.Value - _offset) / 1000;
                if (left <= 0) { _left = 0; Finish(); return; }
                // Rounded up: with a 60-second limit and 800 ms gone, 59.2 shows as 60, and the
                // display reaches 0 only when time is up.
                _left = (int)Math.Ceiling(left);
            }
            // Repaint only when the seconds actually change: four header
            // rebuilds a second is pointless and flickers.
            if (_left != before) BuildTop();
        }

        /// <summary>
        /// Notes when the pause began and shows the overlay; OnKey ignores keys while _paused is
        /// set.
        /// </summary>
        private void Pause()
        {
            _paused = true;
            _pausedAt = Now;
            ShowPause();
        }

        private void Resume()
        {
            // The pause length is added to _offset only once typing has begun; before the first
            // key no time is being counted.
            if (_pausedAt != null && _start != null) _offset += Now - _pausedAt.Value;
            _pausedAt = null;
            _paused = false;
            _pauseLayer.Visibility = System.Windows.Visibility.Collapsed;
            Keyboard.Focus(this);
        }

        // MARK: - Top bar

        private void Toggle(string k)
        {
            // Any name other than "keyboard" or "hands" toggles sound.
            if (k == "keyboard") _ui.Keyboard = !_ui.Keyboard;
            else if (k == "hands") _ui.Hands = !_ui.Hands;
            else _ui.Sound = !_ui.Sound;
            Store.SetLearnUi(_ui);
            Render();
            Keyboard.Focus(this);
        }
        private void ToggleLang()
        {
            // Flips between "hi" and "en", saves, and gets t again after the setting is stored,
            // then rebuilds with the new text.
            _ui.HindiCourseLang = _ui.HindiCourseLang == "hi" ? "en" : "hi";
            Store.SetLearnUi(_ui);
            t = LearnWidgets.TFor(_c);
            Render();
            Keyboard.Focus(this);
        }

        // MARK: - Rendering

        private void Render()
        {
            // The header is rebuilt on every call; the body changes only once lines exist, so the
            // waiting panel stays until SetLines.
            BuildTop();
            if (_units == null) return;
            // On the result screen, an Outcome with a Placement gets the placement page and any
            // other Outcome the normal result page.
            if (_phase == "tip") _body.Content = TipCard();
            else if (_phase == "type") _body.Content = Typing();
            else if (_outcome?.Placement != null) _body.Content = PlacementResult();
            else if (_outcome != null) _body.Content = ResultView();
        }

        /// <summary>
        /// Header icon button; not focusable, so a click leaves keyboard focus on the view, and
        /// "off" is shown dimmed and in the muted colour.
        /// </summary>
        private Button Ghost(string glyph, string label, Action click, bool on = true)
        {
            Button b = new Button { Style = Ui.S("BtnGhost") };
            b.Content = P.Icon(glyph, 18, on ? "PrimaryDark" : "Muted");
            b.ToolTip = label;
            b.Padding = new Thickness(8);
            b.Opacity = on ? 1 : 0.6;
            b.Focusable = false;
            b.Margin = new Thickness(2, 0, 2, 0);
            b.Click += delegate { click(); };
            return b;
        }

        private void BuildTop()
        {
            // The whole header is rebuilt from the current fields on every call.
            _top.Children.Clear();
            DockPanel bar = new DockPanel
            {
                MaxWidth = 1024, Height = 56,
                Margin = new Thickness(12, 0, 12, 0), LastChildFill = true,
            };
            // Docked left; the controls are docked right, and the progress bar, added last, fills
            // the space between them (LastChildFill).
            Button close = Ghost("✕", t("Close lesson", "लेसन बंद करें"), () => Nav.Go(_map));
            DockPanel.SetDock(close, Dock.Left);
            bar.Children.Add(close);

            StackPanel controls = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center,
            };
            DockPanel.SetDock(controls, Dock.Right);
            // The clock chip appears only during a timed typing turn after TickClock has set
            // _left; _left 125 shows "⏱ 2:05".
            if (_phase == "type" && _lesson.TimeSec != null && _left != null)
            {
                controls.Children.Add(new Border
                {
                    CornerRadius = new CornerRadius(12),
                    Background = Ui.B("Surface2"),
                    Padding = new Thickness(8, 4, 8, 4), Margin = new Thickness(8, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    ToolTip = t("Time left", "बचा समय"),
                    Child = new TextBlock
                    {
                        Text = $"⏱ {_left / 60}:{_left % 60:00}",
                        FontFamily = new FontFamily("Consolas"), FontSize = 14,
                        FontWeight = FontWeights.Black, Foreground = Ui.B("InkStrong"),
                    },
                });
            }
            if (_phase == "type") controls.Children.Add(
                Ghost("⏸", t("Pause (Esc)", "रोकें (Esc)"), Pause));
            bool kb = !Blind && _ui.Keyboard, hands = !Blind && _ui.Hands;
            // Blind lessons replace the keyboard and hands toggles with an "eyes off" badge, so
            // hints cannot be switched on.
            if (Blind)
            {
                controls.Children.Add(new Border
                {
                    CornerRadius = new CornerRadius(12), Background = Ui.B("BlueSoft"),
                    Padding = new Thickness(8, 4, 8, 4), VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(4, 0, 4, 0),
                    ToolTip = t("Eyes off: no keyboard on screen", "बिना देखे: स्क्रीन पर कीबोर्ड नहीं"),
                    Child = Ui.Text("👁 " + t("Eyes off", "बिना देखे"), 12, FontWeights.Black, "BlueDark"),
                });
            }
            else
            {
                controls.Children.Add(Ghost("⌨", t("Keyboard", "कीबोर्ड"), () => Toggle("keyboard"), kb));
                controls.Children.Add(Ghost("✋", t("Hands", "हाथ"), () => Toggle("hands"), hands));
            }
            controls.Children.Add(Ghost(_ui.Sound ? "🔊" : "🔇", t("Sound", "आवाज़"),
                () => Toggle("sound"), _ui.Sound));
            // Only Hindi courses get the instruction-language switch, labelled with the current
            // choice.
            if (_c.Language == "hindi")
            {
                // Switches the instruction language between Hindi and English.
                Button lang = new Button
                {
                    Style = Ui.S("BtnGhost"), Focusable = false,
                    ToolTip = "Instruction language / निर्देशों की भाषा",
                    Padding = new Thickness(8, 4, 8, 4),
                    Content = Ui.Text("文A " + (_ui.HindiCourseLang == "en" ? "EN" : "हिं"), 12,
                        FontWeights.Black, "Ink"),
                };
                lang.Click += delegate { ToggleLang(); };
                controls.Children.Add(lang);
            }
            bar.Children.Add(controls);

            // Timed lessons show elapsed time (limit 120 s with 90 left gives 25%); otherwise
            // completed steps over total (30 of 120 gives 25%); with no steps it is 0.
            double pct = _lesson.TimeSec != null && _left != null
                ? Js.Round((_lesson.TimeSec.Value - _left.Value) / _lesson.TimeSec.Value * 100)
                : _totalKeys > 0 ? Js.Round((double)_done / _totalKeys * 100) : 0;
            // The bar is full on the result screen whatever the count.
            Grid bt = LearnWidgets.Bar(_phase == "done" ? 100 : pct, "Primary");
            bt.Margin = new Thickness(8, 0, 8, 0);
            bt.VerticalAlignment = VerticalAlignment.Center;
            bar.Children.Add(bt);
            _top.Children.Add(bar);
        }

        // MARK: - Tip card

        private UIElement TipCard()
        {
            // At most 12 keys are shown. The hands picture needs at least one key and a lesson
            // that is not blind.
            List<string> keys = (_lesson.Keys ?? new List<string>()).Take(12).ToList();
            string finger = keys.Count > 0 && !_lesson.Blind ? LearnKeys.FingerOf(keys[0]) : null;
            bool test = _lesson.Kind == "test";
            var rule = Courses.PassRule(_lesson);
            StackPanel card = new StackPanel
            {
                MaxWidth = 768, Margin = new Thickness(16, 32, 16, 32),
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            card.Children.Add(Ui.Pingu(test ? "cool" : _lesson.Kind == "text" ? "curious" : "cheer", 110));
            card.Children.Add(P.M(P.Center(Ui.Eyebrow(_c.Name)), 0, 12, 0, 0));
            card.Children.Add(P.M(P.Center(P.Hi(Ui.Text(t(_lesson.Title[0], _lesson.Title[1]),
                34, FontWeights.Black, "InkStrong", true))), 0, 4, 0, 0));
            // The pass rule is shown except for placement, and only for tests, lessons with a WPM
            // goal, or an accuracy goal above 90%.
            if (_lesson.Id != "placement" && (test || rule.Item2 > 0 || rule.Item1 > 90))
            {
                TextBlock pass = P.Center(P.Hi(Ui.Text(
                    (rule.Item2 > 0
                        ? t("Pass with " + P.N(rule.Item2) + " WPM and " + P.N(rule.Item1) + "% accuracy.",
                            "पास होने के लिए " + P.N(rule.Item2) + " WPM और " + P.N(rule.Item1) + "% शुद्धता चाहिए।")
                        : t("Pass with " + P.N(rule.Item1) + "% accuracy.",
                            "पास होने के लिए " + P.N(rule.Item1) + "% शुद्धता चाहिए।"))
                    + (test && !_lesson.Final
                        ? " " + t("Passing opens the next unit.", "पास होने पर अगली यूनिट खुल जाएगी।")
                        : ""),
                    16, FontWeights.Bold, "Ink", true)));
                pass.MaxWidth = 448;
                pass.Margin = new Thickness(0, 12, 0, 0);
                card.Children.Add(pass);
            }
            if (_lesson.TimeSec != null)
            {
                // Minutes may be fractional; a 90-second lesson shows 1.5, and the plural "s" is
                // added only above 60 seconds.
                double minutes = _lesson.TimeSec.Value / 60;
                card.Children.Add(P.M(P.Center(Ui.Text("⏱ " + t(
                    P.N(minutes) + " minute" + (_lesson.TimeSec > 60 ? "s" : "") + ". The clock starts at your first key.",
                    P.N(minutes) + " मिनट। घड़ी आपके पहले बटन से शुरू होगी।"),
                    14, FontWeights.ExtraBold, "Muted", true)), 0, 8, 0, 0));
            }
            if (keys.Count > 0)
            {
                WrapPanel caps = new WrapPanel
                {
                    HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 20, 0, 0),
                };
                foreach (string k in keys)
                {
                    Border cap = LearnWidgets.KeyCap(_c.Keyboard, k, 24);
                    cap.MinWidth = 56;
                    cap.CornerRadius = new CornerRadius(16);
                    cap.Padding = new Thickness(12, 8, 12, 8);
                    cap.Margin = new Thickness(4);
                    caps.Children.Add(cap);
                }
                card.Children.Add(caps);
            }
            if (_lesson.Tip != null)
            {
                TextBlock tip = P.Center(P.Hi(Ui.Text(t(_lesson.Tip[0], _lesson.Tip[1]),
                    18, FontWeights.Bold, "Ink", true)));
                tip.MaxWidth = 512;
                tip.Margin = new Thickness(0, 20, 0, 0);
                card.Children.Add(tip);
            }
            if (finger != null)
            {
                // Shows each distinct finger that the listed keys use.
                card.Children.Add(P.M(LearnWidgets.Hands(
                    keys.Select(k => LearnKeys.FingerOf(k)).Distinct(), false, 384), 0, 16, 0, 0));
            }
            // The Start button and Space both call StartLesson.
            Button start = P.Btn(t("Start", "शुरू करें"), "BtnPrimary", StartLesson, true);
            start.Padding = new Thickness(40, 16, 40, 16);
            start.FontSize = 16;
            start.HorizontalAlignment = HorizontalAlignment.Center;
            start.Margin = new Thickness(0, 24, 0, 0);
            card.Children.Add(start);
            card.Children.Add(P.M(P.Center(Ui.Text(t("or press Space", "या स्पेस दबाएं"),
                14, FontWeights.SemiBold, "Muted", true)), 0, 8, 0, 0));
            return card;
        }

        // MARK: - Typing turn

        private UIElement Typing()
        {
            var cur = Current();
            KeyStep step = cur?.Step;
            bool kb = !Blind && _ui.Keyboard;
            bool hands = !Blind && _ui.Hands;
            // Hints count as help when the board, the hands or a timed reveal is on screen; Press
            // stamps this onto the next press.
            _helping = kb || hands || _reveal;
            List<string> fingers = new List<string>();
            if (step != null)
            {
                fingers.Add(LearnKeys.FingerOf(step.Id));
                // Shifted keys add the pinky of the shift side: "lp" for ShiftLeft, "rp"
                // otherwise.
                if (step.ShiftCode != null) fingers.Add(step.ShiftCode == "ShiftLeft" ? "lp" : "rp");
            }
            StackPanel panel = new StackPanel { MaxWidth = 896, Margin = new Thickness(24, 20, 24, 16) };
            // Past the end of the text the panel is left empty.
            if (cur == null) return panel;
            if (_caps)
            {
                panel.Children.Add(new Border
                {
                    CornerRadius = new CornerRadius(12), Background = Ui.B("YellowSoft"),
                    Padding = new Thickness(12, 6, 12, 6), Margin = new Thickness(0, 0, 0, 12),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Child = Ui.Text(t("Caps Lock is on. Turn it off.", "कैप्स लॉक चालू है। इसे बंद करें।"),
                        14, FontWeights.ExtraBold, "InkStrong", true),
                });
            }
            panel.Children.Add(TextLine());
            // The following line is previewed, greyed out and cut with an ellipsis, when there is
            // one.
            if (_line + 1 < _units.Count)
            {
                TextBlock upcoming = P.Center(P.Hi(Ui.Text(_lines[_line + 1], 24, FontWeights.Bold, "Muted", false)));
                upcoming.Opacity = 0.7;
                upcoming.TextTrimming = TextTrimming.CharacterEllipsis;
                upcoming.Margin = new Thickness(0, 8, 0, 0);
                panel.Children.Add(upcoming);
            }
            StackPanel hint = new StackPanel
            {
                MinHeight = 56, Margin = new Thickness(0, 12, 0, 0), VerticalAlignment = VerticalAlignment.Center,
            };
            // The finger name and the key name appear whenever any help is on screen.
            if ((kb || hands || _reveal) && step != null)
            {
                string finger = LearnKeys.FingerOf(step.Id);
                TextBlock which = new TextBlock
                {
                    FontSize = 16, FontWeight = FontWeights.ExtraBold, HorizontalAlignment = HorizontalAlignment.Center,
                };
                which.Inlines.Add(new Run(t(LearnKeys.FingerLabel[finger][0], LearnKeys.FingerLabel[finger][1]))
                    { Foreground = Ui.B("Muted") });
                which.Inlines.Add(new Run("  ·  ") { Foreground = Ui.B("LineStrong") });
                which.Inlines.Add(new Run(LearnKeys.KeyName(_c.Keyboard, step.Id))
                    { Foreground = Ui.B("InkStrong"), FontFamily = Ui.F("Hindi") });
                hint.Children.Add(which);
            }
            // A unit that needs several keys shows each step: done ones green, the current one
            // yellow, later ones plain.
            if (cur.Value.Unit.Keys.Count > 1)
            {
                WrapPanel chord = new WrapPanel
                {
                    HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 8, 0, 0),
                };
                for (int i = 0; i < cur.Value.Unit.Keys.Count; i++)
                {
                    bool done = i < _key;
                    bool now = i == _key;
                    chord.Children.Add(new Border
                    {
                        CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(2),
                        Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(3),
                        BorderBrush = Ui.B(done ? "Green" : now ? "YellowDark" : "Line"),
                        Background = done ? Ui.B("GreenSoft") : now ? Ui.B("Yellow") : Brushes.Transparent,
                        Child = P.Hi(Ui.Text(LearnKeys.KeyName(_c.Keyboard, cur.Value.Unit.Keys[i].Id),
                            14, FontWeights.Black, done || now ? "InkStrong" : "Muted", false)),
                    });
                }
                hint.Children.Add(chord);
            }
            panel.Children.Add(hint);
            // The board appears when the keyboard toggle is on or a hint has been revealed; it
            // carries the finger colours only when hands is on.
            if (kb || _reveal)
            {
                FrameworkElement board = LearnWidgets.Keyboard(_c.Keyboard, step?.Code, step?.ShiftCode, _wrongKey,
                    step != null && step.Shift, null, false, hands ? fingers : null, null, null);
                board.MaxWidth = 768;
                board.Margin = new Thickness(0, 12, 0, board.Margin.Bottom);
                panel.Children.Add(board);
            }
            // The separate hands picture is used only when no board is shown.
            if (hands && !kb && !_reveal)
                panel.Children.Add(P.M(LearnWidgets.Hands(fingers, false, 420), 0, 12, 0, 0));
            // With no help at all, a note explains the reveal rule, or, in a blind test, that
            // there are no hints.
            if (!kb && !hands && !_reveal)
            {
                panel.Children.Add(P.M(P.Center(Ui.Text(NoHints
                    ? t("Eyes-off test: no hints. Keep going.", "बिना देखे टेस्ट: कोई संकेत नहीं। चलते रहें।")
                    : t("Eyes off: pause on a key and it lights up (that costs the 3rd star).",
                        "बिना देखे: किसी बटन पर रुकें तो वह दिख जाएगा (इससे तीसरा स्टार नहीं मिलेगा)।"),
                    14, FontWeights.Bold, "Muted", true)), 0, 24, 0, 0));
            }
            return panel;
        }

        /// <summary>
        /// Draws the current line, sizing the font to fit its length and colouring each unit by
        /// where it is relative to the cursor.
        /// </summary>
        private UIElement TextLine()
        {
            List<TextUnit> units = _units[_line];
            bool hindi = _c.Language == "hindi";
            // Width estimate in ems per unit: 0.95 for Hindi, 0.62 for the monospace font, never
            // below 1.
            double chars = Math.Max(units.Count * (hindi ? 0.95 : 0.62), 1);
            double room = Math.Min(ActualWidth > 0 ? ActualWidth : 1000, 896) - 80;
            // Room divided by width, clamped to 18.4–36. An English line of 40 units at full
            // width: 40 × 0.62 = 24.8 and (896 − 80) / 24.8 ≈ 32.9; 60 units gives 37.2 and about
            // 21.9.
            double size = Math.Max(18.4, Math.Min(36, room / chars));
            TextBlock text = new TextBlock
            {
                FontSize = size, FontWeight = FontWeights.Black, TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center, LineHeight = size * 1.6,
                FontFamily = hindi ? Ui.F("Hindi") : new FontFamily("Consolas, Courier New"),
            };
            for (int i = 0; i < units.Count; i++)
            {
                TextUnit u = units[i];
                if (i == _unit)
                {
                    bool wrong = _wrongKey != null;
                    // A space is drawn as a no-break space so the underline and background show on
                    // it.
                    Run current = new Run(u.Text == " " ? "\u00A0" : u.Text)
                    {
                        Background = Ui.B(wrong ? "RedSoft" : "PrimarySoft"),
                        Foreground = Ui.B(wrong ? "RedDark" : "PrimaryDark"),
                        TextDecorations = TextDecorations.Underline,
                    };
                    // Mid-chord the background turns yellow, replacing red or blue; a miss keeps
                    // its red text.
                    if (_key > 0) current.Background = Ui.B("YellowSoft");
                    text.Inlines.Add(current);
                    // A zero-width space after the current space lets the line still wrap there.
                    if (u.Text == " ") text.Inlines.Add(new Run("\u200B"));
                }
                else
                {
                    Brush ink;
                    // Typed units are drawn in strong ink; later ones in the muted colour at alpha
                    // 153 of 255.
                    if (i < _unit) ink = Ui.B("InkStrong");
                    else
                    {
                        // Expects the "Muted" resource to be a SolidColorBrush, because of this
                        // cast.
                        Color muted = ((SolidColorBrush)Ui.B("Muted")).Color;
                        ink = new SolidColorBrush(Color.FromArgb(153, muted.R, muted.G, muted.B));
                    }
                    text.Inlines.Add(new Run(u.Text) { Foreground = ink });
                }
            }
            return new Border
            {
                CornerRadius = new CornerRadius(24), BorderThickness = new Thickness(2),
                BorderBrush = Ui.B("Line"), Background = Brushes.White,
                Padding = new Thickness(24, 16, 24, 16), Child = text,
            };
        }

        /// <summary>
        /// Rebuilds the pause card on each pause over a nearly opaque white (alpha 242) that hides
        /// the text underneath.
        /// </summary>
        private void ShowPause()
        {
            _pauseLayer.Children.Clear();
            _pauseLayer.Background = new SolidColorBrush(Color.FromArgb(242, 255, 255, 255));
            StackPanel box = new StackPanel();
            box.Children.Add(P.Center(Ui.Text(t("Paused", "रुका हुआ"), 20, FontWeights.Black, "InkStrong", true)));
            box.Children.Add(P.M(P.Center(Ui.Text(t("The paused time doesn't count.", "रुका हुआ समय नहीं गिना जाता।"),
                14, FontWeights.SemiBold, "Muted", true)), 0, 4, 0, 20));
            Button cont = P.Btn(t("Continue", "जारी रखें"), "BtnPrimary", Resume, true);
            box.Children.Add(P.M(cont, 0, 0, 0, 8));
            box.Children.Add(P.M(P.Btn(t("Start again", "फिर से शुरू करें"), "BtnSecondary", () =>
            {
                // Reset doesn't clear _paused, so Start again clears it and hides the layer before
                // restarting.
                _paused = false;
                _pauseLayer.Visibility = System.Windows.Visibility.Collapsed;
                Reset();
            }, true), 0, 0, 0, 8));
            box.Children.Add(P.Btn(t("Leave lesson", "लेसन छोड़ें"), "BtnSecondary", () => Nav.Go(_map), true));
            Border card = new Border
            {
                Style = Ui.S("Card"), BorderThickness = new Thickness(2, 2, 2, 4), Width = 384,
                Padding = new Thickness(24), Child = box,
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
            };
            _pauseLayer.Children.Add(card);
            _pauseLayer.Visibility = System.Windows.Visibility.Visible;
            // Continue gets focus once it is laid out, so Enter or Space resumes; OnKey leaves
            // those keys alone while paused.
            cont.Loaded += delegate { cont.Focus(); };
        }

        // MARK: - Result

        private static double Round1(double n) => Js.Round(n * 10) / 10;

        /// <summary>
        /// Picks the mascot and message, first rule that matches: for a fail, speed or accuracy;
        /// for a pass, new best WPM, more stars than a starred earlier run, a test, 3 stars, or the
        /// default.
        /// </summary>
        private (string Pingu, string En, string Hi) Reaction(Outcome o)
        {
            LessonResult r = o.Result;
            var rule = Courses.PassRule(_lesson);
            if (!o.Passed)
            {
                // Accurate enough, with a WPM goal, so speed was short; the gap is never shown
                // below 0.1. Goal 25 and 22.6 typed give 2.4, which is within 3 and so is "so
                // close".
                if (r.Accuracy >= rule.Item1 && rule.Item2 > 0)
                {
                    double gap = Math.Max(0.1, Round1(rule.Item2 - r.Wpm));
                    string faster = P.N(gap);
                    if (gap <= 3)
                        return ("wow", "So close! Only " + faster + " WPM away.", "बहुत पास! बस " + faster + " WPM और।");
                    return ("curious",
                        "Accurate! Now " + faster + " WPM faster: " + P.N(rule.Item2) + " WPM needed.",
                        "सही टाइप किया! अब " + faster + " WPM और तेज़: " + P.N(rule.Item2) + " WPM चाहिए।");
                }
                // Otherwise accuracy was short: a goal of 95 with 92.5 typed gives 2.5.
                string more = P.N(Math.Max(0.1, Round1(rule.Item1 - r.Accuracy)));
                return ("blush",
                    more + "% more accuracy needed (" + P.N(rule.Item1) + "%). Slow down a little.",
                    more + "% और शुद्धता चाहिए (" + P.N(rule.Item1) + "%)। थोड़ा धीरे चलें।");
            }
            // Compared with the first value of the previous best array, as the WPM.
            if (o.PrevBest != null && r.Wpm > o.PrevBest[0])
            {
                return ("king",
                    "New best speed: " + P.N(o.PrevBest[0]) + " → " + P.N(r.Wpm) + " WPM.",
                    "नई बेस्ट स्पीड: " + P.N(o.PrevBest[0]) + " → " + P.N(r.Wpm) + " WPM।");
            }
            // Only counts when the earlier attempt had at least one star.
            if (o.Stars > o.PrevStars && o.PrevStars > 0)
            {
                return ("joy",
                    $"More stars than last time: {o.PrevStars} → {o.Stars}.",
                    $"पिछली बार से ज़्यादा स्टार: {o.PrevStars} → {o.Stars}।");
            }
            if (_lesson.Kind == "test") return ("cool", "Checkpoint passed!", "चेकपॉइंट पास!");
            if (o.Stars == 3) return ("starstruck", "Perfect accuracy.", "एकदम सही।");
            return ("cheer", "Lesson passed. Try again for 3 stars.", "लेसन पास। 3 स्टार के लिए फिर कोशिश करें।");
        }

        private UIElement ResultView()
        {
            Outcome o = _outcome;
            LessonResult r = o.Result;
            var say = Reaction(o);
            // A Next button needs a pass and a following lesson.
            bool hasNext = o.Passed && _next != null;
            var rule = Courses.PassRule(_lesson);
            int? levelEnd = Courses.LevelEndOf(_c, _lesson.Id);
            // The third-star hint appears for a pass with at least 98% accuracy but under 3 stars,
            // when under 90% was typed unaided.
            bool thirdStarHint = o.Passed && r.Accuracy >= 98 && o.Stars < 3 && r.Unaided < 90;
            Dictionary<string, string> heat = r.Keys.ToDictionary(
                kv => kv.Key, kv => LearnWidgets.HeatOf(kv.Value.N, kv.Value.Miss));
            // Weak keys: not Space, at least 3 attempts (N + Miss); accuracy is N / (N + Miss) ×
            // 100, so 6 right and 2 misses is 75%. Sorted by lowest accuracy, then slowest average
            // ms; those under 98% are kept, at most 5.
            List<(string Id, double Acc, double Ms)> weak = r.Keys
                .Where(kv => kv.Key != "Space" && kv.Value.N + kv.Value.Miss >= 3)
                .Select(kv => (Id: kv.Key,
                    Acc: (double)kv.Value.N / (kv.Value.N + kv.Value.Miss) * 100,
                    Ms: kv.Value.Timed > 0 ? kv.Value.Ms / kv.Value.Timed : 0d))
                .OrderBy(k => k.Acc).ThenByDescending(k => k.Ms)
                .Where(k => k.Acc < 98).Take(5).ToList();

            StackPanel page = new StackPanel { MaxWidth = 768, Margin = new Thickness(16, 24, 16, 48) };
            page.Children.Add(Ui.Pingu(say.Pingu, 120));
            StackPanel stars = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 8, 0, 0),
                ToolTip = t($"{o.Stars} of 3 stars", $"3 में से {o.Stars} स्टार"),
            };
            for (int i = 1; i <= 3; i++)
                stars.Children.Add(P.Icon("★", 40, i <= o.Stars ? "Yellow" : "LineStrong"));
            page.Children.Add(stars);
            page.Children.Add(P.M(P.Center(P.Hi(Ui.Text(t(say.En, say.Hi), 28, FontWeights.Black, "InkStrong", true))),
                0, 8, 0, 0));
            page.Children.Add(P.M(P.Center(Ui.Text("+" + P.N(o.Xp) + " XP", 14, FontWeights.ExtraBold, "PrimaryDark", true)),
                0, 4, 0, 0));
            // The time tile shows m:ss from whole seconds; a Rhythm of 0 shows as a dash.
            int secs = (int)r.Seconds;
            page.Children.Add(P.M(P.Cols(4, new UIElement[]
            {
                LearnWidgets.Tile(t("Speed", "स्पीड"), P.N(r.Wpm), "WPM"),
                LearnWidgets.Tile(t("Accuracy", "शुद्धता"), P.N(r.Accuracy) + "%", null),
                LearnWidgets.Tile(t("Rhythm", "लय"), r.Rhythm != 0 ? P.N(r.Rhythm) : "–", "/100"),
                LearnWidgets.Tile(t("Time", "समय"), $"{secs / 60}:{secs % 60:00}", null),
            }), 0, 24, 0, 0));
            page.Children.Add(P.M(P.Center(Ui.Text(t("Typed without help: " + P.N(r.Unaided) + "%",
                "बिना मदद के टाइप: " + P.N(r.Unaided) + "%"), 14, FontWeights.Bold, "Muted", true)), 0, 8, 0, 0));
            if (thirdStarHint)
            {
                page.Children.Add(new Border
                {
                    CornerRadius = new CornerRadius(12), Background = Ui.B("YellowSoft"),
                    Padding = new Thickness(12, 8, 12, 8), Margin = new Thickness(0, 8, 0, 0), MaxWidth = 512,
                    Child = P.Center(P.Hi(Ui.Text(_lesson.Blind
                        ? t("For the 3rd star, type it without stopping for a hint.",
                            "तीसरे स्टार के लिए बिना संकेत का इंतज़ार किए टाइप करें।")
                        : t("For the 3rd star, turn off the keyboard and hands (buttons at the top) and type without looking.",
                            "तीसरे स्टार के लिए ऊपर के बटन से कीबोर्ड और हाथ बंद करें और बिना देखे टाइप करें।"),
                        14, FontWeights.Bold, "InkStrong", true))),
                });
            }
            // On a fail with a WPM goal, the goal bar compares this try, the best so far, and the
            // goal.
            if (!o.Passed && rule.Item2 > 0)
                page.Children.Add(GoalBar(rule.Item2, r.Wpm, Math.Max(r.Wpm, o.PrevBest?[0] ?? 0)));

            StackPanel actions = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 24, 0, 0),
            };
            if (hasNext)
            {
                actions.Children.Add(P.M(Wide(P.Btn(t("Next lesson", "अगला लेसन") + " →", "BtnPrimary",
                    () => Nav.Go(_next), true)), 4, 0, 4, 0));
            }
            // Try again is the main button unless there is a Next lesson.
            actions.Children.Add(P.M(Wide(P.Btn("↻ " + t("Try again", "फिर से करें"),
                hasNext ? "BtnSecondary" : "BtnPrimary", Reset, true)), 4, 0, 4, 0));
            // A passed final offers the certificate, with a Pro flag in the route for Pro finals,
            // in place of the course-map button.
            if (_lesson.Final && o.Passed)
            {
                actions.Children.Add(P.M(Wide(P.Btn("🏅 " + t("Get certificate", "सर्टिफ़िकेट लें"), "BtnBlue",
                    () => Nav.Go("/learn/" + _c.Id + "/certificate" + (_lesson.Pro ? "?pro=1" : "")), true)), 4, 0, 4, 0));
            }
            else
            {
                actions.Children.Add(P.M(Wide(P.Btn(t("Course map", "कोर्स मैप"), "BtnSecondary",
                    () => Nav.Go(_map), true)), 4, 0, 4, 0));
            }
            page.Children.Add(actions);
            page.Children.Add(P.M(P.Center(Ui.Text(t("Press Enter to continue", "आगे बढ़ने के लिए Enter दबाएं"),
                12, FontWeights.Bold, "Muted", true)), 0, 8, 0, 0));
            // The share link appears when a passed lesson ends a level, as given by LevelEndOf.
            if (o.Passed && levelEnd != null)
                page.Children.Add(P.M(ShareLevel(levelEnd.Value, r.Wpm, r.Accuracy, _lesson.Pro), 0, 12, 0, 0));
            if (!o.Passed)
            {
                page.Children.Add(P.M(P.Center(Ui.Text(t("No limit on tries. Every try trains your fingers.",
                    "कोशिशों की कोई सीमा नहीं। हर कोशिश उंगलियों को तेज़ बनाती है।"),
                    12, FontWeights.Bold, "Muted", true)), 0, 4, 0, 0));
            }
            page.Children.Add(ComeBack());

            if (weak.Count > 0)
            {
                StackPanel box = new StackPanel();
                box.Children.Add(Ui.Text("◎ " + t("Keys to work on", "इन बटनों पर ध्यान दें"),
                    16, FontWeights.Black, "InkStrong", true));
                box.Children.Add(LearnWidgets.KeyChips(_c.Keyboard, weak, t));
                Button practise = P.Btn(t("Practise my weak keys", "कमज़ोर बटनों का अभ्यास"), "BtnSecondary",
                    () => Nav.Go(_weakHref), true);
                practise.HorizontalAlignment = HorizontalAlignment.Left;
                practise.Margin = new Thickness(0, 12, 0, 0);
                box.Children.Add(practise);
                page.Children.Add(Section(box));
            }
            if (r.Confusions.Count > 0)
            {
                StackPanel box = new StackPanel();
                box.Children.Add(Ui.Text(t("Mix-ups", "गड़बड़ी"), 16, FontWeights.Black, "InkStrong", true));
                // At most four confusion pairs; each row reads "pressed got instead of want ×
                // count".
                foreach (var (want, got, count) in r.Confusions.Take(4))
                {
                    WrapPanel row = new WrapPanel { Margin = new Thickness(0, 6, 0, 0) };
                    row.Children.Add(P.Hi(Ui.Text(t("You pressed", "आपने दबाया") + " ", 14, FontWeights.Bold, "Ink", false)));
                    row.Children.Add(LearnWidgets.Kbd(LearnKeys.KeyName(_c.Keyboard, got)));
                    row.Children.Add(P.Hi(Ui.Text(" " + t("instead of", "की जगह") + " ", 14, FontWeights.Bold, "Ink", false)));
                    row.Children.Add(LearnWidgets.Kbd(LearnKeys.KeyName(_c.Keyboard, want)));
                    row.Children.Add(Ui.Text($"  × {count}", 14, FontWeights.Bold, "Muted", false));
                    box.Children.Add(row);
                }
                page.Children.Add(Section(box));
            }

            StackPanel rhythm = new StackPanel();
            rhythm.Children.Add(Ui.Text(t("Your rhythm", "आपकी लय"), 16, FontWeights.Black, "InkStrong", true));
            rhythm.Children.Add(P.M(Ui.Text(t(
                "Each bar is the time between two keys. Even bars mean a steady rhythm; tall bars are stops.",
                "हर बार दो बटनों के बीच का समय है। एक जैसी बार = अच्छी लय; ऊँची बार = रुकना।"),
                13, FontWeights.SemiBold, "Muted", true), 0, 4, 0, 0));
            rhythm.Children.Add(LearnWidgets.RhythmStrip(r.Gaps, t));
            if (r.Hesitations.Count > 0)
            {
                WrapPanel stops = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
                stops.Children.Add(P.Hi(Ui.Text(t("You stopped before:", "इन बटनों से पहले रुके:") + " ",
                    14, FontWeights.Bold, "Ink", false)));
                // Each hesitation adds a key cap for its key id, the first item.
                foreach (var h in r.Hesitations)
                    stops.Children.Add(LearnWidgets.Kbd(LearnKeys.KeyName(_c.Keyboard, h.Item1)));
                rhythm.Children.Add(stops);
            }
            page.Children.Add(Section(rhythm));

            StackPanel fingers = new StackPanel();
            fingers.Children.Add(Ui.Text(t("Fingers", "उंगलियाँ"), 16, FontWeights.Black, "InkStrong", true));
            fingers.Children.Add(LearnWidgets.FingerBars(r.Fingers, t));
            page.Children.Add(Section(fingers));

            StackPanel keysBox = new StackPanel();
            keysBox.Children.Add(Ui.Text(t("Keys in this lesson", "इस लेसन के बटन"), 16, FontWeights.Black, "InkStrong", true));
            keysBox.Children.Add(P.M(Ui.Text(t("Green: all right. Yellow: a few mistakes. Red: many mistakes.",
                "हरा: सब सही। पीला: कुछ गलतियाँ। लाल: बहुत गलतियाँ।"), 13, FontWeights.SemiBold, "Muted", true), 0, 4, 0, 12));
            // The keyboard here shows only the heat colours per key, with no current key and no
            // wrong key.
            keysBox.Children.Add(LearnWidgets.Keyboard(_c.Keyboard, null, null, null, false, heat, true, null, null, null));
            page.Children.Add(Section(keysBox));
            return page;
        }

        private static FrameworkElement Wide(Button b)
        {
            // Widens the horizontal padding and keeps the button's vertical padding.
            b.Padding = new Thickness(32, b.Padding.Top, 32, b.Padding.Bottom);
            return b;
        }

        private static UIElement Section(UIElement child)
        {
            // Wraps a result section in a card with 20 of padding, spaced 20 below the item above.
            return P.M(Ui.Card(child, new Thickness(20)), 0, 20, 0, 0);
        }

        private UIElement GoalBar(double goal, double now, double best)
        {
            // The bar's scale runs to the larger of 115% of the goal and the best. Goal 30 and
            // best 28 give 34.5, so 25 WPM fills 72.5% and the goal mark sits at about 87%.
            double top = Math.Max(goal * 1.15, best);
            StackPanel box = new StackPanel
            {
                MaxWidth = 512, Margin = new Thickness(0, 16, 0, 0),
                ToolTip = t("Best " + P.N(best) + " of " + P.N(goal) + " WPM",
                    P.N(goal) + " में से बेस्ट " + P.N(best) + " WPM"),
            };
            Grid track = new Grid { Height = 16, ClipToBounds = true };
            track.Children.Add(new Border { CornerRadius = new CornerRadius(8), Background = Ui.B("Surface2") });
            Border bestBar = new Border
            {
                CornerRadius = new CornerRadius(8), Background = Ui.B("Yellow"), HorizontalAlignment = HorizontalAlignment.Left,
            };
            Border nowBar = new Border
            {
                CornerRadius = new CornerRadius(8), Background = Ui.B("Primary"), HorizontalAlignment = HorizontalAlignment.Left,
            };
            Border mark = new Border
            {
                Width = 4, Background = Ui.B("InkStrong"), HorizontalAlignment = HorizontalAlignment.Left,
            };
            track.Children.Add(bestBar);
            track.Children.Add(nowBar);
            track.Children.Add(mark);
            // Values above the scale are capped at 100%.
            Func<double, double> pct = v => Math.Min(100, v / top * 100);
            // Widths come from ActualWidth, which is 0 until layout, so they are set on
            // SizeChanged.
            track.SizeChanged += delegate
            {
                bestBar.Width = track.ActualWidth * pct(best) / 100;
                nowBar.Width = track.ActualWidth * pct(now) / 100;
                mark.Margin = new Thickness(track.ActualWidth * pct(goal) / 100, 0, 0, 0);
            };
            box.Children.Add(track);

            Grid labels = new Grid { Margin = new Thickness(0, 4, 0, 0) };
            labels.ColumnDefinitions.Add(new ColumnDefinition());
            labels.ColumnDefinitions.Add(new ColumnDefinition());
            labels.ColumnDefinitions.Add(new ColumnDefinition());
            TextBlock thisTry = Ui.Text(t("This try: " + P.N(now) + " WPM", "इस बार: " + P.N(now) + " WPM"),
                12, FontWeights.ExtraBold, "Muted", false);
            TextBlock yourBest = Ui.Text(t("Your best: " + P.N(best), "आपका बेस्ट: " + P.N(best)),
                12, FontWeights.ExtraBold, "Muted", false);
            yourBest.HorizontalAlignment = HorizontalAlignment.Center;
            Grid.SetColumn(yourBest, 1);
            TextBlock goalText = Ui.Text(t("Goal: " + P.N(goal), "लक्ष्य: " + P.N(goal)),
                12, FontWeights.ExtraBold, "InkStrong", false);
            goalText.HorizontalAlignment = HorizontalAlignment.Right;
            Grid.SetColumn(goalText, 2);
            labels.Children.Add(thisTry);
            labels.Children.Add(yourBest);
            labels.Children.Add(goalText);
            box.Children.Add(labels);
            return box;
        }

        private UIElement ComeBack()
        {
            LearnProgress learn = Store.Learn;
            // Today's XP, looked up under the India day key; 0 when nothing is stored.
            double today = learn.Days.TryGetValue(Progress.IndiaDay(null), out double xp) ? xp : 0;
            int streak = Progress.Streak(learn.Days, null);
            // The daily goal is 30 XP: with 18 earned, the text reads "12 XP to today's goal";
            // once met it shows the streak tomorrow would bring.
            bool goalDone = today >= 30;
            StackPanel box = new StackPanel();
            box.Children.Add(P.Center(Ui.Text("🔥 " + (goalDone
                ? t($"Today's goal done. Come back tomorrow for a {streak + 1}-day streak.",
                    $"आज का लक्ष्य पूरा। कल लौटें, स्ट्रीक {streak + 1} दिन की होगी।")
                : t(P.N(30 - today) + " XP to today's goal.", "आज के लक्ष्य के लिए " + P.N(30 - today) + " XP और।")),
                15, FontWeights.Black, "InkStrong", true)));
            box.Children.Add(P.M(P.Center(Ui.Text(t("20 minutes a day beats 3 hours once a week.",
                "रोज़ 20 मिनट, हफ्ते में एक बार 3 घंटे से बेहतर है।"), 13, FontWeights.SemiBold, "Muted", true)), 0, 4, 0, 8));
            // Opens a calendar reminder with the course name and the course link.
            Button remind = P.Btn("📅 " + t("Remind me every day", "मुझे रोज़ याद दिलाएं"), "BtnSecondary",
                () => OpenUrl(ReminderUrl(t("Typing practice: " + _c.Name, "टाइपिंग अभ्यास: " + _c.NameHi),
                    "https://keyboard-lessons.example/learn/" + _c.Id)), true);
            remind.HorizontalAlignment = HorizontalAlignment.Center;
            box.Children.Add(remind);
            Border card = Ui.Card(box, new Thickness(16));
            card.MaxWidth = 512;
            card.Margin = new Thickness(0, 24, 0, 0);
            return card;
        }

        // A daily calendar event at 19:00 India time, starting tomorrow.
        private static string ReminderUrl(string text, string link)
        {
            // Escapes with Uri.EscapeDataString and writes spaces as "+", as form-encoded query
            // text.
            string E(string s) => Uri.EscapeDataString(s).Replace("%20", "+");
            // Tomorrow's India date with the dashes removed, the compact form the calendar dates
            // field uses.
            string day = Progress.IndiaDay(DateTimeOffset.UtcNow.AddDays(1)).Replace("-", "");
            // Builds a calendar template link for a 20-minute event from 19:00 to 19:20 in the
            // Asia/Kolkata zone, repeating daily; %2F is the slash between start and end.
            return "https://calendar.google.com/calendar/render?action=TEMPLATE&text=" + E(text)
                + "&details=" + E(link) + "&dates=" + day + "T190000%2F" + day
                + "T192000&ctz=Asia%2FKolkata&recur=" + E("RRULE:FREQ=DAILY");
        }

        private static void OpenUrl(string url)
        {
            try
            {
                // Shell execution hands the link to the system's default handler; any failure is
                // caught, so the click has no effect.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception) { }
        }

        private FrameworkElement ShareLevel(int level, double wpm, double acc, bool pro)
        {
            // Level for the share text; null when no level has that number, and then the generic
            // course wording is used.
            Level lv = Courses.Levels.FirstOrDefault(l => l.N == level);
            // A Pro final names all 4 levels; otherwise the level and its English or Hindi title
            // are named when found.
            string what = pro
                ? t("all 4 levels of the free " + _c.Name + " typing course",
                    "मुफ़्त " + _c.NameHi + " टाइपिंग कोर्स के चारों लेवल")
                : lv != null
                    ? t($"Level {lv.N} ({lv.Title[0]}) of the free {_c.Name} typing course",
                        $"मुफ़्त {_c.NameHi} टाइपिंग कोर्स का लेवल {lv.N} ({lv.Title[1]})")
                    : t("the free " + _c.Name + " typing course", "मुफ़्त " + _c.NameHi + " टाइपिंग कोर्स");
            string text = t("I finished " + what + ": " + P.N(wpm) + " WPM, " + P.N(acc) + "% accuracy. Learn free: ",
                    "मैंने " + what + " पूरा किया: " + P.N(wpm) + " WPM, " + P.N(acc) + "% शुद्धता। मुफ़्त सीखें: ")
                + "https://keyboard-lessons.example/learn/" + _c.Id;
            // The whole message, link included, is escaped into the share URL's text parameter.
            TextBlock share = P.Link("↗ " + t("Share on WhatsApp", "WhatsApp पर शेयर करें"),
                () => OpenUrl("https://wa.me/?text=" + Uri.EscapeDataString(text)), 14);
            share.Foreground = Ui.B("Muted");
            share.HorizontalAlignment = HorizontalAlignment.Center;
            return share;
        }

        private UIElement PlacementResult()
        {
            LessonResult r = _outcome.Result;
            LearnPath.Placement pl = _outcome.Placement;
            // Fallback target is the first non-intro lesson; First throws if the course has none.
            Lesson first = Courses.AllLessons(_c).First(x => x.Lesson.Kind != "intro").Lesson;
            // With a checkpoint and a Next lesson the learner goes there; otherwise to the first
            // lesson.
            Lesson go = pl.Checkpoint != null && pl.Next != null ? pl.Next : first;
            StackPanel page = new StackPanel { MaxWidth = 576, Margin = new Thickness(16, 32, 16, 48) };
            page.Children.Add(Ui.Pingu(pl.Checkpoint != null ? "cool" : "curious", 120));
            // UnitNo is shown plus one, so 0 reads "unit 1".
            page.Children.Add(P.M(P.Center(P.Hi(Ui.Text(pl.Checkpoint != null
                ? t($"You start at unit {pl.UnitNo + 1}", $"आप यूनिट {pl.UnitNo + 1} से शुरू करेंगे")
                : t("Start with lesson 1", "लेसन 1 से शुरू करें"),
                28, FontWeights.Black, "InkStrong", true))), 0, 12, 0, 0));
            page.Children.Add(P.M(P.Center(Ui.Text(t(
                "You typed " + P.N(r.Wpm) + " WPM with " + P.N(r.Accuracy) + "% accuracy, with no keyboard on screen.",
                "आपने स्क्रीन पर कीबोर्ड के बिना " + P.N(r.Wpm) + " WPM और " + P.N(r.Accuracy) + "% शुद्धता से टाइप किया।"),
                16, FontWeights.Bold, "Ink", true)), 0, 8, 0, 0));
            // Without a checkpoint, under 92% accuracy gets an accuracy-first note and anything
            // else a note about speed.
            page.Children.Add(P.M(P.Center(Ui.Text(pl.Checkpoint != null
                ? t("Every unit before it is open, and you can still go back to any lesson.",
                    "इससे पहले की सारी यूनिट खुल गई हैं, और आप किसी भी लेसन पर वापस जा सकते हैं।")
                : r.Accuracy < 92
                    ? t("Accuracy comes first. The early lessons build the habits that make you fast later.",
                        "पहले शुद्धता। शुरू के लेसन वो आदतें बनाते हैं जिनसे बाद में स्पीड आती है।")
                    : t("The early lessons will make you faster quickly.", "शुरू के लेसन आपको जल्दी तेज़ बना देंगे।"),
                14, FontWeights.SemiBold, "Muted", true)), 0, 8, 0, 0));
            StackPanel actions = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 24, 0, 0),
            };
            // Opens the chosen lesson by its course route; the course map is the other choice.
            actions.Children.Add(P.M(Wide(P.Btn(t("Go to: " + go.Title[0], "आगे: " + go.Title[1]) + " →", "BtnPrimary",
                () => Nav.Go("/learn/" + _c.Id + "/" + go.Id), true)), 4, 0, 4, 0));
            actions.Children.Add(P.M(Wide(P.Btn(t("Course map", "कोर्स मैप"), "BtnSecondary",
                () => Nav.Go(_map), true)), 4, 0, 4, 0));
            page.Children.Add(actions);
            return page;
        }
    }
}
