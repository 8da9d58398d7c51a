/*
 * Runs one timed typing attempt, or its warm-up, as a WPF control. The constructor resolves the
 * exam's screen rules with the candidate's saved overrides and creates a TypingSession. It then
 * builds one of two layouts, and a 250 ms DispatcherTimer ticks the session and calls Update,
 * which repaints the clock, buttons, helper bar, passage colours, overlay cards, hall sound and
 * hall lock from a fresh snapshot. Each settings change goes through SetOverride and ApplyUi,
 * which rebuild the layout and drawer around the same reused text box and passage host. The
 * session reports the end through Finished, which either shows the warm-up panel or hands the raw
 * attempt and changed rules to the runner.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GT.Core.Keyboards;
using GT.Core.Models;
using GT.Core.Text;
using GT.Core.Typing;
using GT.Windows.Typing;

namespace GT.Windows.Views
{
    /// <summary>The typing screen itself, in the standard exam look or the TCS look, with a settings drawer for practice.</summary>
    public class TypingScreenView : UserControl
    {
        /// <summary>Hall-lock input: blocks system keys while the clock runs.</summary>
        private readonly HallLock _lock = new HallLock();

        /// <summary>
        /// Filled by BuildPassage with one Run per word and per whitespace stretch. Justified and
        /// wrapped, so each word Run can be recoloured in place without moving the text.
        /// </summary>
        private readonly TextBlock _passageText = new TextBlock { TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Justify };

        /// <summary>The slot the passage lives in, so the same view can show the text, or a "printed paper" note when this exam gives the passage on paper.</summary>
        private readonly Border _passageHost = new Border();
        /// <summary>
        /// Only the non-whitespace Runs, in passage order, so index i here is compared with the
        /// i-th typed word in UpdatePassage.
        /// </summary>
        private readonly List<Run> _words = new List<Run>();
        /// <summary>
        /// Created once and moved between layouts by BuildLayout. The session and its adapter keep
        /// working with this same instance across rebuilds.
        /// </summary>
        private readonly TextBox _box;
        private readonly Grid _root = new Grid();
        /// <summary>
        /// Hosts the countdown, paused and cancel cards. Its Tag holds the key of the card now
        /// shown.
        /// </summary>
        private readonly Grid _overlay = new Grid { Visibility = Visibility.Collapsed };
        /// <summary>
        /// Drives the whole screen: every tick advances the session and repaints through Update.
        /// </summary>
        private readonly DispatcherTimer _timer;
        private readonly ScrollViewer _passageScroll;
        /// <summary>
        /// Assigned by StandardLook or TcsLook on every rebuild, hence the null-forgiving
        /// initialisers; Update must not run before the first BuildLayout.
        /// </summary>
        private TextBlock _clock = null!, _helperBar = null!;
        private Button _pauseBtn = null!, _submitBtn = null!;
        /// <summary>
        /// Key click on or off for this screen. Starts from the exam's SoundDefault and is pushed
        /// to the session when toggled.
        /// </summary>
        private bool _sound;
        /// <summary>
        /// _warmupOver is set once the warm-up's session finishes; from then on the pause, submit
        /// and focus logic treat the screen as idle. _stored reflects the last SaveUnfinished
        /// result and starts true so the pause card promises saving until a save says otherwise.
        /// </summary>
        private bool _warmupOver, _stored = true;
        /// <summary>
        /// Set whenever the layout or the colouring rules change, so UpdatePassage resets every
        /// word to plain text before marking again.
        /// </summary>
        private bool _passageDirty = true;
        /// <summary>
        /// Word index last highlighted, or -1 when nothing is highlighted yet, so the first pass
        /// always paints.
        /// </summary>
        private int _lastCurrent = -1;
        /// <summary>
        /// Either "cancel", while the cancel confirmation is open, or null. Update and ShowOverlay
        /// read it to show the dialog and to keep the hall lock off.
        /// </summary>
        private string? _dialog;
        /// <summary>
        /// The time line of the current paused card, updated each tick without rebuilding the card.
        /// </summary>
        private TextBlock? _pausedClock;
        /// <summary>
        /// Created on the first blocked key and reused afterwards.
        /// </summary>
        private DispatcherTimer? _toastTimer;

        // A short click sound, made once and shared by every screen.
        private static byte[]? _clickWav;
        /// <summary>
        /// Each view has its own player over the shared bytes; each player reads its own
        /// MemoryStream.
        /// </summary>
        private readonly System.Media.SoundPlayer _click;

        /// <summary>
        /// Exposes the real input box to callers outside the view.
        /// </summary>
        public TextBox TypingBox => _box;

        private readonly ExamRunner _r;
        private readonly Exam _exam;
        private readonly ExamVariant _variant;
        private readonly Passage _passage;
        private readonly RunOptions _run;
        private readonly bool _warmup;

        /// <summary>The exam's own rules. Every screen override starts from this.</summary>
        private readonly ResolvedUi _examUi;

        /// <summary>The candidate's own changes to this exam. Kept apart from the exam's, so Reset can drop exactly what was changed, and so "this test differed from the exam" can say which rules and which did not.</summary>
        private ScreenOverrides _over;

        /// <summary>The rules this test ran under: the exam's, with this test's changes on top.</summary>
        private ResolvedUi _ui;

        /// <summary>The panel's "show helpers" toggle, kept separate from the store so Reset can clear it.</summary>
        private bool _helpers;

        /// <summary>
        /// True only when OpenDrawer paused a running test, so CloseDrawer resumes just that pause
        /// and not one the candidate made.
        /// </summary>
        private bool _drawerPausedForUs;

        /// <summary>How far into <see cref="_words"/> marks and the highlight have been decided. The range between this and the live position is repainted once before it is written off for good.</summary>
        private int _markedUpTo;

        /// <summary>
        /// Owns the typing logic, clock and state; this view only renders its snapshots and
        /// forwards the rules.
        /// </summary>
        private readonly TypingSession _s;
        /// <summary>
        /// Connects the session to the WPF TextBox and the app's keyboard handling.
        /// </summary>
        private readonly TextBoxTypingBox _adapter;

        /// <summary>
        /// Text size bounds and default used by Font; the size itself lives in the shared
        /// preferences.
        /// </summary>
        public const int FontMin = 14, FontMax = 28, FontDefault = 18;

        public TypingScreenView(ExamRunner r, Passage passage, RunOptions run)
        {
            // Runner, exam, variant, passage and run options stay fixed for the life of the view;
            // only the rules in _over and _ui change.
            _r = r; _exam = r.Exam; _variant = r.Variant; _passage = passage; _run = run;
            _warmup = run.Warmup;
            _examUi = r.Ui;
            // Saved overrides are loaded per exam slug and variant id, so a change made on one
            // variant does not carry to another.
            _over = Store.GetScreen(_exam.Slug, _variant.Id, _examUi);
            _ui = _over.Apply(_examUi);
            // The run's helpers flag is copied so the drawer toggle and Reset can change it
            // without touching the run options.
            _helpers = run.Helpers;
            _sound = _ui.SoundDefault == "on";
            // True when the variant's language is written in Devanagari; both the passage and the
            // box then use the Hindi font.
            var dev = Labels.Devanagari(_variant.Language);

            Focusable = false;
            Background = Brushes.White;
            FontFamily = Ui.F("ExamUi");
            Foreground = Ui.B("ExText");
            TextOptions.SetTextFormattingMode(this, TextFormattingMode.Ideal);

            _passageText.FontFamily = dev ? Ui.F("Hindi") : Ui.F("ExamPassage");
            // Runs are built once here; layout rebuilds reuse them and only repaint colours.
            BuildPassage(passage.Text);
            _passageScroll = new ScrollViewer { Content = _passageText, Padding = new Thickness(10, 6, 10, 6), Focusable = false };

            _box = new TextBox
            {
                FontFamily = dev ? Ui.F("Hindi") : Ui.F("ExamPassage"),
                Padding = new Thickness(12, 8, 12, 8),
                Foreground = Ui.B("ExText"),
            };

            // The toast text is fixed. ShowToast only shows and hides it when the hall lock drops
            // a key.
            _toast.Text = "Locked during the test, like the exam hall. Press Pause to leave.";
            _toast.Background = new SolidColorBrush(Color.FromArgb(238, 32, 32, 32));
            _toast.Foreground = Brushes.White;
            _toast.Padding = new Thickness(16, 10, 16, 10);
            _toast.FontSize = 15;
            _toast.HorizontalAlignment = HorizontalAlignment.Center;
            _toast.VerticalAlignment = VerticalAlignment.Top;
            _toast.Margin = new Thickness(0, 80, 0, 0);
            _toast.IsHitTestVisible = false;
            // The root grid stays the Content for good; BuildLayout only swaps its children.
            Content = _root;

            // The click WAV is generated on first use and kept in the static field for every later
            // screen.
            _clickWav = _clickWav ?? MakeClick();
            _click = new System.Media.SoundPlayer(new MemoryStream(_clickWav));
            _click.Load();

            // The adapter is built before the session because the session needs it; the session is
            // attached back to it afterwards.
            _adapter = new TextBoxTypingBox(_box, MainWindow.Current.Keys);
            // With the KrutiDev keyboard the session is also given the passage's Kruti form, when
            // one exists, as the raw original for scoring; the warm-up never gets it.
            string? kruti = run.Keyboard == "krutidev" && !string.IsNullOrEmpty(passage.Kruti) ? passage.Kruti : null;
            // Warm-up runs use the runner's warm-up length instead of the variant's duration, and
            // get no OnSave, so a warm-up is never stored as an unfinished test. With helpers on
            // the session does not start by itself on mount.
            _s = new TypingSession(new SessionOptions
            {
                Text = passage.Text,
                Language = _variant.Language,
                Engine = KeyboardEngine.For(run.Keyboard, run.OsInscript),
                DurationSec = _warmup ? r.Warmup.Item1 : _variant.DurationSec,
                Backspace = _ui.Backspace,
                LockSpaceAtEnd = _ui.LockSpaceAtEnd,
                AllowRepeat = _ui.AllowRepeatPassage,
                BlockDoubleSpace = _ui.BlockDoubleSpace,
                StopAtWords = StopAt(),
                OriginalRaw = _warmup ? null : kruti,
                StartOnMount = !run.Helpers,
                Sound = _sound,
                Resume = run.Resume,
                OnSave = _warmup ? null : (Action<SessionState>)Save,
                OnStart = AskStartToken,
                OnFinish = Finished,
            }, _adapter);
            // Closes the loop: the adapter can only forward input once the session exists.
            _adapter.Session = _s;
            // A resumed test keeps the start token it already got, which makes AskStartToken skip
            // a second request.
            _startToken = run.Resume?.StartToken;
            // Any exception from playing the click is swallowed, so a sound failure cannot break
            // typing.
            _s.Click += () => { try { _click.Play(); } catch { } };
            // Blocked presses are dropped on a hook thread; it raises this on the UI thread.
            _lock.Blocked += ShowToast;

            // Must come after the session exists: BuildLayout ends with Update, which reads the
            // session snapshot.
            BuildLayout();

            // Four ticks a second keeps the clock's whole-second display and the countdown
            // current.
            _timer = new DispatcherTimer(DispatcherPriority.Normal) { Interval = TimeSpan.FromMilliseconds(250) };
            _timer.Tick += (s, e) => { _s.Tick(); Update(); };
            _timer.Start();

            // Deactivation is hooked only once the control is in a window. Focus is set at Input
            // priority so the box exists in the visual tree when it is focused.
            Loaded += (s, e) => { Window.GetWindow(this)!.Deactivated += OnDeactivated; Update(); Dispatcher.BeginInvoke(new Action(Refocus), DispatcherPriority.Input); };
            // Leaving the screen stops the clock, the hall sound and the hall lock, and unhooks
            // the window event so a left screen cannot pause anything.
            Unloaded += (s, e) => { HallSound.Playing(false); _timer.Stop(); _lock.Set(false); var w = Window.GetWindow(this); if (w != null) w.Deactivated -= OnDeactivated; };
            // Passage colours follow each edit instead of waiting for the next tick.
            _box.TextChanged += (s, e) => UpdatePassage();
            PreviewKeyDown += (s, e) =>
            {
                // Escape closes the drawer only while it is open; otherwise it reaches the session
                // untouched.
                if (e.Key == Key.Escape && _drawerLayer.Visibility == Visibility.Visible) { CloseDrawer(); e.Handled = true; }
            };
        }

        /// <summary>
        /// Shown in both looks' top bars. For example, a warm-up of a variant labelled "Skill"
        /// reads "&lt;short name&gt; Skill Typing Test (Warm-up)".
        /// </summary>
        private string ExamName => _exam.ShortName + " " + _variant.Label + " Typing Test" + (_warmup ? " (Warm-up)" : "");

        /// <summary>The only place the slider value is read, so Reset and the slider can never disagree.</summary>
        private int FontSize_ => Store.Prefs.FontSize;

        /// <summary>
        /// The practice helpers force both the current-word highlight and the right/wrong marks on,
        /// whatever the exam rules say.
        /// </summary>
        private bool Highlight => _helpers || _ui.HighlightCurrentWord;
        private bool Marks => _helpers || _ui.WordMarks;

        // ============ paper (print-and-type exams) ============

        /// <summary>"paper": a real exam that gives the passage on paper. "hidden": the candidate chose to hide it. null: type from the screen passage.</summary>
        private string? PaperState => _run.Paper == "print" && !_warmup ? "paper" : _ui.ShowPassage || _warmup ? null : "hidden";

        /// <summary>
        /// With no paper state the scrolling passage goes into the host; otherwise a centred note
        /// replaces it, and UpdatePassage then stops painting words.
        /// </summary>
        private void UpdatePassageHost()
        {
            var mode = PaperState;
            if (mode == null) { _passageHost.Child = _passageScroll; return; }
            var note = Ui.Rich(mode == "hidden"
                ? "**The passage is hidden.** Type from your printout or from memory. Show it again in Settings."
                : "**Type from your printed passage.** This exam gives the passage on paper, so it is not shown on the screen.", 16, null);
            note.MaxWidth = 440;
            note.TextAlignment = TextAlignment.Center;
            note.HorizontalAlignment = HorizontalAlignment.Center;
            note.VerticalAlignment = VerticalAlignment.Center;
            note.LineHeight = 28;
            _passageHost.Child = note;
        }

        // ============ layout ============

        /// <summary>A paper exam practised on screen: a note says the real exam hands out the passage on paper. Nothing in the timing changes.</summary>
        private bool PaperNote => _run.Paper == "screen" && !_warmup;

        /// <summary>
        /// Placed in row 0 of either look's grid, above the passage.
        /// </summary>
        private UIElement PaperScreenNote() => new Border
        {
            BorderBrush = Ui.B("ExWarn"), BorderThickness = new Thickness(1), Background = Ui.B("ExWarnBg"),
            Padding = new Thickness(12, 5, 12, 5), Margin = new Thickness(0, 0, 0, 8),
            Child = Ui.Rich("**Practice only:** in the real exam the passage is handed to you on paper, not shown on the screen.", 13, null),
        };

        /// <summary>
        /// One bar per layout; Update fills it and collapses it when empty.
        /// </summary>
        private TextBlock NewHelperBar() => new TextBlock { FontSize = 13, Foreground = new SolidColorBrush(Color.FromRgb(0x40, 0x40, 0x40)), Margin = new Thickness(0, 6, 0, 0) };

        /// <summary>
        /// The button turns warning coloured and its label changes when the overrides change any
        /// typing rule, using the same RuleChanges list that is sent with the result.
        /// </summary>
        private Button SettingsButton(Thickness pad)
        {
            // RuleChanges compares the overrides with the exam's own rules; a non-empty list marks
            // the test as custom.
            bool changed = _over.RuleChanges(_examUi).Count > 0;
            var b = new Button
            {
                Content = changed ? "⚙ Settings · Custom rules" : "⚙ Settings",
                Style = Ui.S("ExSmallBtn"), Padding = pad, Margin = new Thickness(4, 0, 4, 0), Focusable = false,
                ToolTip = changed ? "Settings: you changed this exam's typing rules. Open to see or reset them." : "Settings (pauses the test)",
            };
            if (changed) { b.Background = Ui.B("ExWarnBg"); b.BorderBrush = Ui.B("ExWarn"); }
            b.Click += (s, e) => OpenDrawer();
            return b;
        }

        /// <summary>Hall sound, next to Settings: plays other candidates typing, like in the exam hall.</summary>
        private Button? _hallBtn;

        /// <summary>
        /// The hall sound state is global in HallSound, so the label is read from there each time
        /// the button is built or clicked.
        /// </summary>
        private Button HallButton(Thickness pad)
        {
            _hallBtn = new Button { Style = Ui.S("ExSmallBtn"), Padding = pad, Margin = new Thickness(4, 0, 4, 0), Focusable = false };
            // Update runs right away so the hall sound starts or stops without waiting for the
            // next tick.
            _hallBtn.Click += (s, e) => { HallSound.SetOn(!HallSound.On); UpdateHallButton(); Update(); Refocus(); };
            UpdateHallButton();
            return _hallBtn;
        }

        /// <summary>
        /// Server token for this attempt; written from a thread-pool continuation, read on the UI
        /// thread in Save and Finished.
        /// </summary>
        private string? _startToken;
        private System.Threading.Tasks.Task<string>? _startTask;

        /// <summary>
        /// Called by the session when typing starts. No token is asked for warm-ups, the practice
        /// exam, custom variants, or when a resumed test already has one.
        /// </summary>
        private void AskStartToken()
        {
            if (_warmup || _exam.Slug == "practice" || _variant.Custom != null || _startToken != null) return;
            // The passage id is sent, or its slug when it has no id.
            _startTask = Services.Api.StartAttempt(_exam.Slug, _variant.Id, _passage.Id ?? _passage.Slug);
            // Runs on the default task scheduler, not the UI thread; a failed or cancelled request
            // leaves _startToken null.
            _startTask.ContinueWith(t => { if (t.Status == System.Threading.Tasks.TaskStatus.RanToCompletion) _startToken = t.Result; }, System.Threading.Tasks.TaskScheduler.Default);
        }

        /// <summary>
        /// Called by the session to persist progress; the token goes into the state so a resumed
        /// attempt keeps the same server start.
        /// </summary>
        private void Save(SessionState state)
        {
            state.StartToken = _startToken;
            // The outcome is kept in _stored; it feeds both the pause card's text and the overlay
            // key, so the card is rebuilt when saving starts or stops working.
            _stored = Store.SaveUnfinished(new UnfinishedTest
            {
                ExamSlug = _exam.Slug, VariantId = _variant.Id, DurationSec = _variant.DurationSec,
                Keyboard = _run.Keyboard, OsInscript = _run.OsInscript, Helpers = _helpers, PaperOnScreen = _run.Paper == null ? (bool?)null : _run.Paper == "screen", Passage = _passage, State = state,
            });
        }

        /// <summary>Re-resolve the rules after a change, hand the typing rules to the session, and rebuild the screen.</summary>
        private void ApplyUi()
        {
            // Rules are always recomputed from the exam's rules plus the overrides, never edited
            // in place.
            _ui = _over.Apply(_examUi);
            var o = _s.Opts;
            // Only these three typing rules are pushed to the live session; the others were handed
            // over when the session was created.
            o.Backspace = _ui.Backspace; o.BlockDoubleSpace = _ui.BlockDoubleSpace; o.StopAtWords = StopAt();
            // The layout is rebuilt first so the drawer, rebuilt next, sees the new rules.
            BuildLayout();
            BuildDrawer();
        }

        /// <summary>
        /// Word cut-off for "stop at the input limit". The count is taken from the Kruti text when
        /// typing KrutiDev, else from the passage text, against the variant's passage limit.
        /// Returns null when the rule is off or in the warm-up.
        /// </summary>
        private int? StopAt()
        {
            string? k = _run.Keyboard == "krutidev" && !string.IsNullOrEmpty(_passage.Kruti) ? _passage.Kruti : null;
            return _ui.StopAtLimit && !_warmup ? ResolvedUi.WordsWithinLimit(k ?? _passage.Text, _variant.Passage) : (int?)null;
        }

        // Re-attach-safe: a control may sit in a panel, a decorator or a content control.
        private static void Detach(FrameworkElement e)
        {
            // A WPF element can have one logical parent, so each reused element is removed from
            // whichever kind of parent holds it before the new layout adds it.
            if (e.Parent is Panel pnl) pnl.Children.Remove(e);
            else if (e.Parent is Decorator dec) dec.Child = null;
            else if (e.Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Rebuilds the whole screen for the current rules. The box, passage host, warm-up panel
        /// and toast are detached first because the new look adds them again.
        /// </summary>
        private void BuildLayout()
        {
            Detach(_box);
            Detach(_passageHost);
            Detach(_warmEnd);
            Detach(_toast);
            // Clearing the root also releases the overlay and the drawer layer, which are added
            // back below.
            _root.Children.Clear();
            // Forgets the shown overlay card so ShowOverlay builds it again inside the new layout.
            _overlay.Tag = null;

            // Later children sit on top in the grid: the look, then the warm-up panel, the overlay
            // cards, the drawer, and the toast above all.
            _root.Children.Add(_ui.Look == "tcs" ? TcsLook() : StandardLook());
            _root.Children.Add(_warmEnd);
            _root.Children.Add(_overlay);
            _root.Children.Add(_drawerLayer);
            _root.Children.Add(_toast);

            // Either look keeps the box colour from the GreenBox rule.
            _box.Background = _ui.GreenBox ? Ui.B("ExGreen") : Brushes.White;
            // With scrolling off the scroll bar is only hidden; UpdatePassage still scrolls to
            // follow the current word.
            _passageScroll.VerticalScrollBarVisibility = _ui.PassageScroll ? ScrollBarVisibility.Auto : ScrollBarVisibility.Hidden;
            UpdatePassageHost();
            ApplyFont();
            // A new layout may change which marks apply, so the next UpdatePassage repaints every
            // word.
            _passageDirty = true;
            // _s can be null only while the constructor is still running.
            if (_s != null) Update();
        }

        /// <summary>
        /// The standard exam layout: blue title, black exam bar, the controls row, and the bordered
        /// body with passage and box, with Cancel and Submit at the bottom.
        /// </summary>
        private UIElement StandardLook()
        {
            var root = new DockPanel();

            var title = new Border { Background = Ui.B("ExBlue"), Padding = new Thickness(16, 10, 16, 10) };
            title.Child = new TextBlock { Text = "Typing Test · " + _passage.Title, Foreground = Brushes.White, FontSize = 16, HorizontalAlignment = HorizontalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
            DockPanel.SetDock(title, Dock.Top);
            root.Children.Add(title);

            var bar = new Border { Background = Ui.B("ExBlack"), Padding = new Thickness(4, 2, 4, 2) };
            bar.Child = new TextBlock { Text = ExamName, Foreground = Brushes.White, FontSize = 12 };
            DockPanel.SetDock(bar, Dock.Top);
            root.Children.Add(bar);

            var page = new DockPanel { Margin = new Thickness(64, 12, 64, 12) };

            var left = new StackPanel { Orientation = Orientation.Horizontal };
            // With the toolbar rule the sound, full screen and optional size buttons sit in a
            // rounded pill; without it only the size buttons show.
            if (_ui.Toolbar)
            {
                var toolbar = new Border { CornerRadius = new CornerRadius(999), BorderBrush = new SolidColorBrush(Color.FromRgb(0xE5, 0xE5, 0xE5)), BorderThickness = new Thickness(1), Padding = new Thickness(10, 4, 10, 4) };
                var tb = new StackPanel { Orientation = Orientation.Horizontal };
                tb.Children.Add(SmallBtn(_sound ? "🔊" : "🔇", (s, e) => ToggleSound(), "Key sound"));
                tb.Children.Add(SmallBtn("⛶", (s, e) => ToggleFullscreen(), "Full screen"));
                if (_ui.FontResize) AddFontButtons(tb);
                toolbar.Child = tb;
                left.Children.Add(toolbar);
            }
            else AddFontButtons(left);

            var right = new StackPanel { Orientation = Orientation.Horizontal };
            // The pause button only pauses; resuming is done from the paused card.
            _pauseBtn = SmallBtn("❚❚ Pause", (s, e) => { _s.Pause(); Update(); });
            right.Children.Add(_pauseBtn);
            // The warm-up gets no hall-sound button.
            if (!_warmup) right.Children.Add(HallButton(new Thickness(12, 4, 12, 4)));
            right.Children.Add(SettingsButton(new Thickness(12, 4, 12, 4)));
            _clock = new TextBlock { FontWeight = FontWeights.Bold, FontSize = 16, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(16, 0, 16, 0) };
            right.Children.Add(_clock);
            // The user tile, like the exam screen's corner avatar.
            var tile = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            tile.Children.Add(new Border { Width = 48, Height = 48, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Background = new SolidColorBrush(Color.FromRgb(0xF5, 0xF5, 0xF5)), Child = new TextBlock { Text = "👤", FontSize = 26, Foreground = Brushes.Gray, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center } });
            tile.Children.Add(new TextBlock { Text = Services.CandidateName, FontSize = 12, FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Center });
            right.Children.Add(tile);
            // The right group is docked and added before the left one, since a DockPanel's last
            // child fills the remaining space.
            DockPanel.SetDock(right, Dock.Right);
            page.Children.Add(right);
            page.Children.Add(left);

            DockPanel.SetDock(page, Dock.Top);
            root.Children.Add(page);

            // Cancel | Submit, one in each half of the bottom bar.
            var actions = new Grid { Margin = new Thickness(16, 20, 16, 24) };
            // Two equal columns put Cancel and Submit each in the centre of its half.
            actions.ColumnDefinitions.Add(new ColumnDefinition());
            actions.ColumnDefinitions.Add(new ColumnDefinition());
            // Action buttons are not focusable, so clicking them never takes focus from the typing
            // box.
            var cancel = new Button { Content = "Cancel", Style = Ui.S(""), Background = Ui.B("ExCancel"), HorizontalAlignment = HorizontalAlignment.Center, Focusable = false }; cancel.Click += (s, e) => OnCancel();
            _submitBtn = new Button { Content = "Submit", Style = Ui.S(""), HorizontalAlignment = HorizontalAlignment.Center, Focusable = false }; _submitBtn.Click += (s, e) => OnSubmit();
            actions.Children.Add(cancel);
            Grid.SetColumn(_submitBtn, 1);
            actions.Children.Add(_submitBtn);
            DockPanel.SetDock(actions, Dock.Bottom);
            root.Children.Add(actions);

            // The exam-screen body: a bordered box with the blue "Keyboard Layout / Language" band on top, the passage, and the typing box under it.
            var box = new Border { BorderBrush = new SolidColorBrush(Color.FromRgb(0xE5, 0xE5, 0xE5)), BorderThickness = new Thickness(1), Margin = new Thickness(24, 0, 24, 0) };
            var body = new DockPanel();
            box.Child = body;
            // The keyboard and language band is shown only when the exam's rules ask for it.
            if (_ui.KeyboardBar)
            {
                var info = new Border { Background = Ui.B("ExBlue"), Padding = new Thickness(28, 6, 28, 6) };
                var infoRow = new StackPanel { Orientation = Orientation.Horizontal };
                infoRow.Children.Add(new TextBlock { Text = "Keyboard Layout: " + Labels.Keyboard(_run.Keyboard), Foreground = Brushes.White, Margin = new Thickness(0, 0, 36, 0) });
                infoRow.Children.Add(new TextBlock { Text = "Language: " + Labels.Language(_variant.Language), Foreground = Brushes.White });
                info.Child = infoRow;
                DockPanel.SetDock(info, Dock.Top);
                body.Children.Add(info);
            }

            var field = new Grid { Margin = new Thickness(14) };
            field.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Star rows split the free height 34 to 22 between passage and box, with minimums of
            // 160 and 128 pixels; row 2 is a fixed 28-pixel gap.
            field.RowDefinitions.Add(new RowDefinition { Height = new GridLength(34, GridUnitType.Star), MinHeight = 160 });
            field.RowDefinitions.Add(new RowDefinition { Height = new GridLength(28) });
            field.RowDefinitions.Add(new RowDefinition { Height = new GridLength(22, GridUnitType.Star), MinHeight = 128 });
            field.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            body.Children.Add(field);

            // Row 0 is Auto, so without the paper note it takes no space.
            if (PaperNote) field.Children.Add(PaperScreenNote());

            _passageHost.BorderBrush = Ui.B("ExBorder");
            _passageHost.BorderThickness = new Thickness(1);
            _passageHost.Background = new SolidColorBrush(Color.FromRgb(0xFA, 0xFA, 0xFA));
            Grid.SetRow(_passageHost, 1);
            field.Children.Add(_passageHost);

            // The standard look gives the box a thicker border in the submit colour; the TCS look
            // uses the plain border.
            _box.BorderBrush = Ui.B("ExSubmit");
            _box.BorderThickness = new Thickness(2);
            Grid.SetRow(_box, 3);
            field.Children.Add(_box);

            _helperBar = NewHelperBar();
            Grid.SetRow(_helperBar, 4);
            field.Children.Add(_helperBar);

            root.Children.Add(box);
            return root;
        }

        /// <summary>
        /// The TCS layout: grey top strip with controls and Exit, a blue band with size buttons,
        /// candidate block and clock, then passage and box of equal height, and END TYPING TEST at
        /// the bottom.
        /// </summary>
        private UIElement TcsLook()
        {
            var root = new DockPanel();

            // Thin TCS top strip: the exam name on the left, the buttons on the right.
            var topBar = new DockPanel();
            var strip = new Border
            {
                Child = topBar,
                Background = Ui.B("ExGrey"),
                BorderBrush = new SolidColorBrush(Color.FromRgb(0xD4, 0xD4, 0xD4)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(12, 4, 12, 4),
            };
            var nav = new StackPanel { Orientation = Orientation.Horizontal };
            // Rebuilt here because each look creates its own pause button; Update enables it only
            // while the test runs.
            _pauseBtn = new Button { Content = "❚❚ Pause", Style = Ui.S("ExSmallBtn"), FontSize = 12, Padding = new Thickness(12, 2, 12, 2), Margin = new Thickness(4, 0, 4, 0), Focusable = false }; _pauseBtn.Click += (s, e) => { _s.Pause(); Update(); };
            nav.Children.Add(_pauseBtn);
            if (!_warmup) { var hall = HallButton(new Thickness(12, 2, 12, 2)); hall.FontSize = 12; nav.Children.Add(hall); }
            var more = SettingsButton(new Thickness(12, 2, 12, 2)); more.FontSize = 12; nav.Children.Add(more);
            // Exit asks for the same cancel confirmation as the standard look's Cancel.
            var exit = new Button { Content = "Exit", Style = Ui.S("ExSmallBtn"), FontSize = 12, Padding = new Thickness(12, 2, 12, 2), Margin = new Thickness(4, 0, 0, 0), Focusable = false }; exit.Click += (s, e) => OnCancel();
            nav.Children.Add(exit);
            // The nav group is docked right and added first so the exam name fills the rest of the
            // strip.
            DockPanel.SetDock(nav, Dock.Right);
            topBar.Children.Add(nav);
            topBar.Children.Add(new TextBlock { Text = ExamName, FontSize = 12, VerticalAlignment = VerticalAlignment.Center, Foreground = new SolidColorBrush(Color.FromRgb(0x40, 0x40, 0x40)) });
            DockPanel.SetDock(strip, Dock.Top);
            root.Children.Add(strip);

            // Blue band with the text size buttons, the candidate's NAME/ROLL block and the time-left clock.
            var band = new Grid { Background = Ui.B("ExBlueTcs") };
            var bandBox = new Border { Child = band, Padding = new Thickness(16, 6, 16, 6), Background = Ui.B("ExBlueTcs") };
            // The two outer star columns are equal, so the candidate block in the Auto middle
            // column stays centred between the size buttons and the clock.
            band.ColumnDefinitions.Add(new ColumnDefinition());
            band.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            band.ColumnDefinitions.Add(new ColumnDefinition());
            var sizes = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            // Steps go to Font: -2 and +2 change the size within the bounds, 0 restores the
            // default.
            foreach (var (text, step) in new[] { ("A-", -2), ("A", 0), ("A+", 2) })
            {
                var bt = new Button { Content = text, Width = 24, Height = 24, Margin = new Thickness(0, 0, 6, 0), Background = Brushes.White, BorderThickness = new Thickness(0), FontWeight = FontWeights.Bold, FontSize = 12, Focusable = false };
                bt.Click += (s, e) => Font(step);
                sizes.Children.Add(bt);
            }
            band.Children.Add(sizes);

            var person = new StackPanel { Orientation = Orientation.Horizontal };
            // Avatar and NAME/ROLL NUMBER block, with the values in yellow.
            person.Children.Add(new Border { Width = 36, Height = 36, Background = Brushes.White, Child = new TextBlock { Text = "👤", FontSize = 22, Foreground = Brushes.Gray, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center } });
            var yellow = new SolidColorBrush(Color.FromRgb(0xFD, 0xE0, 0x47));
            var bio = new TextBlock { FontSize = 11, FontWeight = FontWeights.Bold, Foreground = Brushes.White, Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, LineHeight = 16 };
            bio.Inlines.Add(new Run("NAME : "));
            bio.Inlines.Add(new Run(Services.CandidateName) { Foreground = yellow });
            bio.Inlines.Add(new LineBreak());
            bio.Inlines.Add(new Run("ROLL NUMBER : "));
            bio.Inlines.Add(new Run("0000000000") { Foreground = yellow });
            person.Children.Add(bio);
            Grid.SetColumn(person, 1);
            band.Children.Add(person);

            // Right-aligned in the last band column; Update writes the "Time Left : " text into
            // it.
            _clock = new TextBlock { Foreground = Brushes.White, FontWeight = FontWeights.Bold, FontSize = 20, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(_clock, 2);
            band.Children.Add(_clock);
            DockPanel.SetDock(bandBox, Dock.Top);
            root.Children.Add(bandBox);

            // Submit on the white bar, centred.
            var bottom = new StackPanel { Margin = new Thickness(0, 0, 0, 16) };
            _submitBtn = new Button { Content = "END TYPING TEST", Style = Ui.S(""), HorizontalAlignment = HorizontalAlignment.Center, Focusable = false }; _submitBtn.Click += (s, e) => OnSubmit();
            bottom.Children.Add(_submitBtn);
            DockPanel.SetDock(bottom, Dock.Bottom);
            root.Children.Add(bottom);

            var panel = new Grid { Margin = new Thickness(12) };
            panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Equal star rows give passage and box the same share, each at least 160 pixels, with
            // an 8-pixel gap between them.
            panel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star), MinHeight = 160 });
            panel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8) });
            panel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star), MinHeight = 160 });
            panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            if (PaperNote) panel.Children.Add(PaperScreenNote());

            _passageHost.BorderBrush = Ui.B("ExBorder");
            _passageHost.BorderThickness = new Thickness(1);
            _passageHost.Background = Brushes.White;
            Grid.SetRow(_passageHost, 1);
            panel.Children.Add(_passageHost);

            _box.BorderBrush = Ui.B("ExBorder");
            _box.BorderThickness = new Thickness(1);
            Grid.SetRow(_box, 3);
            panel.Children.Add(_box);

            _helperBar = NewHelperBar();
            Grid.SetRow(_helperBar, 4);
            panel.Children.Add(_helperBar);

            root.Children.Add(panel);
            return root;
        }

        /// <summary>
        /// Builds the small toolbar buttons; they take no focus, so the typing box keeps it.
        /// </summary>
        private Button SmallBtn(string text, RoutedEventHandler click, string? tip = null)
        {
            var b = new Button { Content = text, Style = Ui.S("ExSmallBtn"), Margin = new Thickness(4, 0, 4, 0), Focusable = false, ToolTip = tip };
            b.Click += click;
            return b;
        }

        /// <summary>
        /// Used by the toolbar, the standard look's left group and the drawer's "Text size" row.
        /// </summary>
        private void AddFontButtons(Panel p)
        {
            p.Children.Add(SmallBtn("A−", (s, e) => Font(-2), "Smaller text"));
            // The middle button's text is swapped for an underlined "A" as its face.
            var a = SmallBtn("A", (s, e) => Font(0), "Normal text size"); a.Content = new TextBlock { Text = "A", TextDecorations = TextDecorations.Underline };
            p.Children.Add(a);
            p.Children.Add(SmallBtn("A+", (s, e) => Font(2), "Larger text"));
        }

        /// <summary>
        /// Step 0 resets to 18. Other steps clamp to 14 through 28: at 28, +2 stays 28; at 16, -2
        /// gives 14. The size is saved to the shared preferences.
        /// </summary>
        private void Font(int step)
        {
            var p = Store.Prefs;
            // Step 0 means "default", not "no change".
            p.FontSize = step == 0 ? FontDefault : Math.Max(FontMin, Math.Min(FontMax, p.FontSize + step));
            Store.SavePrefs();
            ApplyFont();
        }

        /// <summary>
        /// Passage line height is 1.55 times the size, so 18 gives 27.9. The box uses the same
        /// size.
        /// </summary>
        private void ApplyFont()
        {
            _passageText.FontSize = FontSize_;
            _passageText.LineHeight = FontSize_ * 1.55;
            _box.FontSize = FontSize_;
            // A size button click must not leave the box unfocused.
            Refocus();
        }

        /// <summary>
        /// The sound icon is built into the toolbar button, so the layout is rebuilt to show the
        /// new state.
        /// </summary>
        private void ToggleSound() { _sound = !_sound; _s.SoundOn = _sound; BuildLayout(); Refocus(); }
        private void ToggleFullscreen() { MainWindow.Current.SetFullScreen(!MainWindow.Current.IsFullScreen); Refocus(); }

        /// <summary>Typing needs the box focused. Buttons keep the focus they get themselves.</summary>
        private void Refocus()
        {
            // No focus while paused, after the warm-up, or with the drawer open, so the overlay
            // buttons and drawer controls keep their own focus.
            if (_s == null || _s.IsPaused || _warmupOver || _drawerLayer.Visibility == Visibility.Visible) return;
            _adapter.Focus();
        }

        /// <summary>
        /// Builds a mono 16-bit PCM WAV in memory: a 44-byte RIFF header, then 661 samples of a
        /// decaying 1800 Hz sine.
        /// </summary>
        private static byte[] MakeClick()
        {
            const int n = 661; // ~30 ms at 22050 Hz
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            // RIFF size is 36 header bytes after this field plus 2 bytes per sample: 36 + 1322 =
            // 1358.
            bw.Write("RIFF".ToCharArray()); bw.Write(36 + n * 2);
            bw.Write("WAVE".ToCharArray()); bw.Write("fmt ".ToCharArray());
            // fmt chunk of 16 bytes: PCM format 1, one channel, 22050 samples per second.
            bw.Write(16); bw.Write((short)1); bw.Write((short)1); bw.Write(22050);
            // Byte rate 22050 × 2 = 44100, block align 2 bytes, 16 bits per sample.
            bw.Write(44100); bw.Write((short)2); bw.Write((short)16);
            bw.Write("data".ToCharArray()); bw.Write(n * 2);
            for (int i = 0; i < n; i++)
            {
                double t = i / 22050.0;
                // The envelope falls from 0.04 at the start to 0.04 × 0.0025 = 0.0001 after 30 ms.
                double env = 0.04 * Math.Pow(0.0025, t / 0.03);
                // Scaled by 32767 × 4, the peak is about 0.16 × 32767 ≈ 5243, well inside the
                // 16-bit range.
                short v = (short)(Math.Sin(2 * Math.PI * 1800 * t) * env * 32767 * 4);
                bw.Write(v);
            }
            return ms.ToArray();
        }

        /// <summary>
        /// Each blocked key restarts the 2.5-second timer, so the toast stays until 2.5 seconds
        /// after the last blocked key.
        /// </summary>
        private void ShowToast()
        {
            _toast.Visibility = Visibility.Visible;
            if (_toastTimer == null) { _toastTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2.5) }; _toastTimer.Tick += (s, e) => { _toast.Visibility = Visibility.Collapsed; _toastTimer.Stop(); }; }
            _toastTimer.Stop(); _toastTimer.Start();
        }

        /// <summary>Split the passage keeping whitespace, so the reflowed text is identical except markup.</summary>
        private void BuildPassage(string text)
        {
            // The capturing group makes Regex.Split return the whitespace runs as well as the
            // words, so joining the Runs gives the passage text back exactly.
            foreach (var seg in System.Text.RegularExpressions.Regex.Split(text, "([\\t\\n\\v\\f\\r \\u00A0\\u1680\\u2000-\\u200A\\u2028\\u2029\\u202F\\u205F\\u3000\\uFEFF]+)"))
            {
                // A passage that starts or ends with whitespace yields an empty first or last
                // segment, which is skipped.
                if (seg.Length == 0) continue;
                var r = new Run(seg);
                _passageText.Inlines.Add(r);
                // A segment counts as a word unless every character is whitespace by Js.IsWs.
                if (!seg.All(c => Js.IsWs(c))) _words.Add(r);
            }
        }

        /// <summary>
        /// Curly double and single quotes become straight ones on both sides of the comparison, so
        /// typing a straight quote for a curly one still counts as correct.
        /// </summary>
        private static string FoldQuotes(string w)
        {
            return w
                .Replace('“', '"').Replace('”', '"')
                .Replace('‘', '\'').Replace('’', '\'');
        }

        /// <summary>Colour decided words and move the highlight. Repaints only what moved, so a long passage does not stutter while typing.</summary>
        private void UpdatePassage()
        {
            // Nothing is painted while the passage is replaced by the paper or hidden note.
            if (_s == null || PaperState != null) return;
            // Current is the index of the word being typed; every word before it is decided.
            int cur = _s.Snapshot().Current;
            if (_passageDirty)
            {
                // After a rebuild the passage is repainted in full.
                foreach (var w in _words) w.Foreground = Ui.B("ExText");
                _markedUpTo = 0; _lastCurrent = -1; _passageDirty = false;
            }
            if (Marks)
            {
                // Marks compare the i-th typed word with the i-th passage word after quote
                // folding.
                var mine = Js.SplitWords(_s.TypedText);
                // Up to the larger of the live position and the last marked one. Example: marked
                // up to 5 and backspaced to word 3, then words 0 to 2 get done or wrong colours
                // and words 3 and 4 go back to plain text.
                int hi = Math.Max(cur, _markedUpTo);
                for (int i = 0; i < hi && i < _words.Count; i++)
                {
                    bool ok = i < mine.Count && FoldQuotes(mine[i]) == FoldQuotes(_words[i].Text);
                    _words[i].Foreground = i < cur ? (ok ? Ui.B("ExDone") : Ui.B("ExWrong")) : Ui.B("ExText");
                }
                // The next call resets anything between here and wherever the candidate moves back
                // to.
                _markedUpTo = cur;
            }
            // The highlight and scroll work only when the current word changes.
            if (cur == _lastCurrent) return;
            if (Highlight)
            {
                // The old highlight is cleared unless marks moved past it: with marks on and the
                // position moving forward, the loop above has already coloured that word. Moving
                // back, the loop stops below the old word, so it is cleared here.
                if (_lastCurrent >= 0 && _lastCurrent < _words.Count && (!Marks || _lastCurrent >= cur)) _words[_lastCurrent].Foreground = Ui.B("ExText");
                if (cur < _words.Count) _words[cur].Foreground = Ui.B("ExBlue");
            }
            _lastCurrent = cur;

            // Scrolling follows the current word when highlighting is on or when the scroll bar is
            // hidden and the reader cannot scroll themselves.
            if ((Highlight || !_ui.PassageScroll) && cur < _words.Count)
            {
                try
                {
                    // Top of the word's first character in passage coordinates, compared with the
                    // current scroll offset.
                    var rect = _words[cur].ContentStart.GetCharacterRect(System.Windows.Documents.LogicalDirection.Forward);
                    double top = rect.Top, inView = top - _passageScroll.VerticalOffset;
                    // Scrolls when the word is above the view or in its bottom 2.5 lines. At size
                    // 18 that band is 45 pixels, and the word is placed 28.8 pixels below the top.
                    if (inView < 0 || inView > _passageScroll.ViewportHeight - FontSize_ * 2.5)
                        _passageScroll.ScrollToVerticalOffset(Math.Max(0, top - FontSize_ * 1.6));
                }
                catch (InvalidOperationException) { }
            }
        }

        /// <summary>
        /// Decides whether Submit is disabled. The limit is counted in words or in characters by
        /// the passage unit: with a 300-word limit and 250 typed, SubmitAtLimit keeps it locked.
        /// The warm-up and helpers never lock it.
        /// </summary>
        private bool SubmitLocked
        {
            get
            {
                var v = _s.Snapshot();
                bool reachedLimit = _variant.Passage.Unit == "words" ? v.Words >= _variant.Passage.Size : v.Chars >= _variant.Passage.Size;
                return !_warmup && !_helpers && (_ui.LockSubmit || (_ui.SubmitAtLimit && !reachedLimit));
            }
        }

        /// <summary>
        /// Repaints everything from one snapshot; called by the timer tick, after clicks, and after
        /// settings changes.
        /// </summary>
        private void Update()
        {
            var v = _s.Snapshot();
            _clock.Text = _ui.Look == "tcs" ? "Time Left : " + Labels.Clock(v.RemainingSec) : "Time left:- " + Labels.Clock(v.RemainingSec);
            // Pause works only while the test is running and not paused.
            _pauseBtn.IsEnabled = v.Started && !v.Paused && !_warmupOver;
            bool locked = SubmitLocked;
            _submitBtn.IsEnabled = !locked && !_warmupOver;
            // The tooltip explains the lock: either the test ends only when time runs out, or
            // submit opens after the limit, for example "Submit opens after 300 words".
            _submitBtn.ToolTip = locked ? (_ui.LockSubmit ? "The test ends by itself when the time is over" : $"Submit opens after {Labels.IndianNumber(_variant.Passage.Size)} {(_variant.Passage.Unit == "words" ? "words" : "keystrokes")}") : null;
            // Disabled buttons show no tooltip by default, so this keeps the explanation visible
            // on the locked button.
            ToolTipService.SetShowOnDisabled(_submitBtn, true);

            var hs = new List<string>();
            // Helpers add speed, words out of the passage's word count, and backspaces; the
            // keystroke counter can also come from the exam rule alone.
            if (_helpers) { hs.Add("Speed: " + Js.ToJsString(v.Wpm) + " wpm"); hs.Add($"Words: {v.Words} / {_s.PassageWords}"); }
            if (_helpers || _ui.ShowKeystrokeCounter) hs.Add($"Keystrokes: {v.Keystrokes}");
            if (_helpers) hs.Add($"Backspaces: {v.Backspaces}");
            // Items are joined by five spaces; with none the bar collapses.
            _helperBar.Text = string.Join("     ", hs);
            _helperBar.Visibility = hs.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

            UpdatePassage();
            ShowOverlay(v);
            // Hall sound plays while the test runs, and also during the countdown and during a
            // pause made by opening the drawer. The warm-up never plays it.
            HallSound.Playing(v.Started && !v.Finished && !_warmup && !_warmupOver && (!v.Paused || v.Countdown > 0 || _drawerPausedForUs));
            // The lock is held only when the preference is on, the test is running, no cancel
            // dialog or drawer is open, and the window is full screen.
            _lock.Set(Store.Prefs.HallLock && v.Started && !v.Paused && !v.Finished && !_warmupOver && _dialog == null && _drawerLayer.Visibility != Visibility.Visible && MainWindow.Current.IsFullScreen);
        }

        // ============ submit / cancel ============

        /// <summary>Test hook. Ends the test exactly like submitting would, so a screenshot can catch the result screens without driving 100 words of typing.</summary>
        public void DevSubmit() => OnSubmit();

        /// <summary>
        /// Submit does nothing while locked; otherwise the session ends and calls Finished.
        /// </summary>
        private void OnSubmit() { if (!SubmitLocked) _s.Finish(); }

        /// <summary>
        /// A warm-up leaves straight away; a real test first asks for confirmation through the
        /// overlay.
        /// </summary>
        private void OnCancel()
        {
            if (_warmup) { Leave(); return; }
            _dialog = "cancel"; Update();
        }

        /// <summary>
        /// Picks one card by a key and rebuilds it only when the key changes, so the 250 ms tick
        /// does not recreate the card each time.
        /// </summary>
        private void ShowOverlay(SessionView v)
        {
            // After a real test finishes the overlay is hidden; Finished takes over.
            if (v.Finished && !_warmupOver) { _overlay.Visibility = Visibility.Collapsed; return; }

            bool drawer = _drawerLayer.Visibility == Visibility.Visible;
            // The key is "cancel" for the dialog, "count" plus the number during the countdown, or
            // "paused" plus the pause count and save status, for example "paused2True". While the
            // drawer made the pause and no countdown runs, there is no card, since the drawer
            // shows its own note.
            string? key = _dialog == "cancel" ? "cancel" : v.Paused && !_warmupOver && (!drawer || v.Countdown != 0) ? v.Countdown > 0 ? "count" + v.Countdown : "paused" + v.Pauses + _stored : null;
            if (key == null) { _overlay.Visibility = Visibility.Collapsed; _overlay.Tag = null; return; }
            // While paused the clock keeps moving; refresh just the number instead of flashing the whole card.
            if (key.StartsWith("paused") && _overlay.Tag as string == key)
            {
                if (_pausedClock != null) _pausedClock.Text = "Time left: " + Labels.Clock(v.RemainingSec);
                return;
            }
            // The same countdown number or an open dialog needs no rebuild.
            if (_overlay.Tag as string == key) return;
            _overlay.Tag = key;
            _overlay.Children.Clear();
            _overlay.Visibility = Visibility.Visible;

            var card = new StackPanel { MaxWidth = 420, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            _overlay.Children.Add(card);

            if (_dialog == "cancel")
            {
                // Dimmed backdrop; the test behind stays visible.
                _overlay.Background = new SolidColorBrush(Color.FromArgb(153, 0, 0, 0));
                var inner = new StackPanel();
                var box = new Border { Background = Brushes.White, CornerRadius = new CornerRadius(6), Padding = new Thickness(24), Child = inner };
                inner.Children.Add(CardText("Cancel the test?", 20, FontWeights.Bold));
                inner.Children.Add(CardText("Your typing will not be scored or saved.", 14, FontWeights.Normal, Brushes.DimGray));
                var row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 18, 0, 0) };
                var no = new Button { Content = "No, keep typing", Style = Ui.S("ExSmallBtn"), Margin = new Thickness(6), Padding = new Thickness(14, 8, 14, 8) };
                // Clearing the Tag makes the next ShowOverlay build the right card again.
                no.Click += (s, e) => { _dialog = null; _overlay.Tag = null; Update(); Refocus(); };
                var yes = new Button { Content = "Yes, cancel", Style = Ui.S(""), Background = Ui.B("ExCancel"), Margin = new Thickness(6) };
                // Confirming counts a cancel, removes any stored unfinished copy of this test, and
                // returns to the instructions.
                yes.Click += (s, e) => { Store.NoteCancel(); Store.ClearUnfinished(_exam.Slug, _variant.Id); Leave(); };
                row.Children.Add(no); row.Children.Add(yes);
                inner.Children.Add(row);
                card.Children.Add(box);
                // Deferred to Input priority so the button is focusable by then; Enter or Space
                // then keeps typing rather than cancelling.
                Dispatcher.BeginInvoke(new Action(() => no.Focus()), DispatcherPriority.Input);
                return;
            }

            // Countdown and paused cards cover the screen in white, so the passage is hidden while
            // paused.
            _overlay.Background = Brushes.White;
            if (v.Countdown > 0)
            {
                // Shows the seconds left before the session resumes typing.
                card.Children.Add(CardText(v.Countdown.ToString(), 96, FontWeights.Bold));
                card.Children.Add(CardText("Get your hands on the keys.", 15, FontWeights.Normal, Brushes.DimGray));
                return;
            }

            card.Children.Add(CardText(_warmup ? "Warm-up paused" : "Test paused", 24, FontWeights.Bold));
            // Kept in a field so later ticks update just this line.
            _pausedClock = CardText("Time left: " + Labels.Clock(v.RemainingSec), 18, FontWeights.Bold);
            card.Children.Add(_pausedClock);
            if (_warmup)
                card.Children.Add(CardText("The clock is stopped. The warm-up is not saved or scored.", 14, FontWeights.Normal, Brushes.DimGray));
            else
            {
                // Pause counts use "time" or "times", for example "Paused 1 time".
                card.Children.Add(CardText("The clock is stopped. Paused " + v.Pauses + " " + (v.Pauses == 1 ? "time" : "times") + "; your result will show this.", 14, FontWeights.Normal, Brushes.DimGray));
                card.Children.Add(CardText(_stored ? "Your typing is saved on this computer. You can close the app and resume within 24 hours." : "This computer can't save the test, so keep the app open to resume.", 14, FontWeights.Normal, Brushes.DimGray));
            }

            var resume = new Button { Content = "▶  Resume", Style = Ui.S(""), FontSize = 18, Padding = new Thickness(32, 12, 32, 12), Margin = new Thickness(0, 24, 0, 0), HorizontalAlignment = HorizontalAlignment.Center };
            // Resuming returns to full screen first when the exam's rules ask for it.
            resume.Click += (s, e) => { if (_ui.FullscreenOnStart) MainWindow.Current.SetFullScreen(true); _s.Resume(); Update(); };
            card.Children.Add(resume);

            var links = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 22, 0, 0) };
            // The early-submit link is offered only when Submit is not locked.
            if (!SubmitLocked) links.Children.Add(Link(_warmup ? "End the warm-up" : "Submit now", () => _s.Finish()));
            links.Children.Add(Link(_warmup ? "Back to the instructions" : "Cancel the test", OnCancel));
            card.Children.Add(links);

            Dispatcher.BeginInvoke(new Action(() => resume.Focus()), DispatcherPriority.Input);
        }

        /// <summary>
        /// Static switch shared by every screen: when set, leaving the window pauses the test.
        /// </summary>
        public static bool PauseWhenLeft = true;

        /// <summary>
        /// Switching away from the window pauses the test, except after a warm-up has ended.
        /// </summary>
        private void OnDeactivated(object? s, EventArgs e) { if (PauseWhenLeft && !_warmupOver) { _s.Pause(); Update(); } }

        /// <summary>The settings drawer. Pauses the clock while open.</summary>
        private readonly Grid _drawerLayer = new Grid { Visibility = Visibility.Collapsed };

        /// <summary>
        /// Shows the current global hall-sound state in the label, colours and tooltip.
        /// </summary>
        private void UpdateHallButton()
        {
            bool on = HallSound.On;
            _hallBtn!.Content = "👥 Hall sound: " + (on ? "On" : "Off");
            _hallBtn.Background = on ? new SolidColorBrush(Color.FromRgb(0x26, 0x26, 0x26)) : Brushes.White;
            _hallBtn.Foreground = on ? Brushes.White : Brushes.Black;
            _hallBtn.ToolTip = on ? "Turn off the sound of other candidates typing" : "Hear other candidates typing around you, like in the exam hall";
        }

        /// <summary>
        /// Opening settings pauses a running test and notes that it did, so closing resumes only
        /// that pause.
        /// </summary>
        private void OpenDrawer()
        {
            var v = _s.Snapshot();
            bool pause = v.Started && !v.Paused && !v.Finished;
            // Sets hall sound before the pause; Update below recomputes it from the same
            // conditions.
            HallSound.Playing(pause && !_warmup && !_warmupOver && _drawerLayer.Visibility != Visibility.Visible);
            if (pause) _s.Pause();
            _drawerPausedForUs = pause;
            _drawerLayer.Visibility = Visibility.Visible;
            BuildDrawer();
            Update();
        }

        /// <summary>
        /// Closing clears the drawer's controls; OpenDrawer rebuilds them next time.
        /// </summary>
        private void CloseDrawer()
        {
            _drawerLayer.Visibility = Visibility.Collapsed;
            _drawerLayer.Children.Clear();
            // A test that was already paused when settings opened stays paused.
            if (_drawerPausedForUs) _s.Resume();
            _drawerPausedForUs = false;
            Update();
            Refocus();
        }

        /// <summary>Change one of this exam's options, keep only what actually differs now, save it for the exam, and apply it.</summary>
        private void SetOverride(Action<ScreenOverrides> change)
        {
            var o = _over.Copy();
            change(o);
            o.DropExamValues(_examUi);
            _over = o;
            Store.SaveScreen(_exam.Slug, _variant.Id, _over);
            ApplyUi();
        }

        /// <summary>The look, the text size and the typing rules, for this exam. A note says what the exam has whenever this differs, so the panel is honest rather than quiet.</summary>
        private void BuildDrawer()
        {
            // Rebuilt after each change so every row shows current values.
            _drawerLayer.Children.Clear();

            // With the test paused by the drawer the scrim is a solid dark colour and hides the
            // passage; otherwise it is a light dim. A click on it closes the drawer.
            var scrim = new Border { Background = _drawerPausedForUs ? new SolidColorBrush(Color.FromRgb(0x26, 0x26, 0x26)) : new SolidColorBrush(Color.FromArgb(77, 0, 0, 0)) };
            scrim.MouseLeftButtonUp += (s, e) => CloseDrawer();
            _drawerLayer.Children.Add(scrim);

            var panel = new DockPanel { Width = 384, Background = Brushes.White };
            _drawerLayer.Children.Add(new Border { Child = panel, HorizontalAlignment = HorizontalAlignment.Right, BorderBrush = new SolidColorBrush(Color.FromRgb(0xD4, 0xD4, 0xD4)), BorderThickness = new Thickness(1, 0, 0, 0) });

            var header = new DockPanel { Background = Ui.B("ExBlue") };
            var hb = new Border { Child = header, Padding = new Thickness(16, 10, 10, 10), Background = Ui.B("ExBlue") };
            var close = new Button { Content = "✕", Foreground = Brushes.White, Background = Brushes.Transparent, BorderThickness = new Thickness(0), FontSize = 16, Cursor = Cursors.Hand, ToolTip = "Close settings" };
            close.Click += (s, e) => CloseDrawer();
            DockPanel.SetDock(close, Dock.Right);
            header.Children.Add(close);
            header.Children.Add(new TextBlock { Text = "⚙ Typing settings", Foreground = Brushes.White, FontWeight = FontWeights.Bold, FontSize = 15, VerticalAlignment = VerticalAlignment.Center });
            DockPanel.SetDock(hb, Dock.Top);
            panel.Children.Add(hb);

            if (_drawerPausedForUs)
            {
                var note = new Border { Background = new SolidColorBrush(Color.FromRgb(0xFA, 0xFA, 0xFA)), Padding = new Thickness(16, 6, 16, 6), Child = new TextBlock { Text = "The clock is stopped while settings are open. Close to continue.", FontSize = 12, TextWrapping = TextWrapping.Wrap } };
                DockPanel.SetDock(note, Dock.Top);
                panel.Children.Add(note);
            }

            var foot = new DockPanel { Background = Ui.B("ExGrey") };
            var fb = new Border { Child = foot, Padding = new Thickness(16, 10, 16, 10), Background = Ui.B("ExGrey") };
            var done = new Button { Content = "Close", Style = Ui.S("") };
            done.Click += (s, e) => CloseDrawer();
            DockPanel.SetDock(done, Dock.Right);
            foot.Children.Add(done);
            // Reset is available only when something differs from the exam: an override or the
            // helpers.
            var reset = new Button { Content = "↺ Exam settings", Style = Ui.S("ExSmallBtn"), HorizontalAlignment = HorizontalAlignment.Left, IsEnabled = !_over.IsEmpty || _helpers };
            // Reset drops all overrides and helpers, saves the empty set, and rebuilds with the
            // exam's rules.
            reset.Click += (s, e) => { _over = new ScreenOverrides(); _helpers = false; _passageDirty = true; Store.SaveScreen(_exam.Slug, _variant.Id, _over); ApplyUi(); };
            foot.Children.Add(reset);
            DockPanel.SetDock(fb, Dock.Bottom);
            panel.Children.Add(fb);

            var body = new StackPanel { Margin = new Thickness(16, 4, 16, 12) };
            panel.Children.Add(new ScrollViewer { Content = body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });

            // o holds the candidate's overrides, ui the exam's own rules; each control shows the
            // override when present, else the exam value.
            var o = _over;
            var ui = _examUi;

            Section(body, "Screen", null);
            string look = o.Look ?? ui.Look;
            var looks = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var (val, label) in new[] { ("standard", "Exam screen"), ("tcs", "TCS") })
            {
                bool on = look == val;
                var b = new Button { Content = label, Padding = new Thickness(12, 4, 12, 4), Background = on ? Ui.B("ExSubmit") : Brushes.White, Foreground = on ? Brushes.White : Ui.B("ExText"), BorderBrush = Brushes.Gray, Cursor = Cursors.Hand };
                b.Click += (s, e) => SetOverride(n => n.Look = val);
                looks.Children.Add(b);
            }
            // An "Exam:" hint names the exam's look only when the chosen look differs.
            Row(body, "Screen look", look != ui.Look ? "Exam: " + (ui.Look == "tcs" ? "TCS" : "Exam screen") : null, looks);

            var sizes = new StackPanel { Orientation = Orientation.Horizontal };
            AddFontButtons(sizes);
            Row(body, "Text size", null, sizes);

            // Full screen belongs to the window, not to this exam, so it is not stored as an
            // override.
            Toggle(body, "Full screen", null, MainWindow.Current.IsFullScreen, null, v => { MainWindow.Current.SetFullScreen(v); BuildDrawer(); });

            Section(body, "Passage", null);
            // Exams in paper mode get no "show passage" toggle.
            if (!ui.PaperMode)
                Toggle(body, "Show the passage on screen", "Off: type from a printout or from memory.", o.ShowPassage ?? true, true, v => SetOverride(n => n.ShowPassage = v));
            Toggle(body, "Highlight the word to type", null, o.HighlightCurrentWord ?? ui.HighlightCurrentWord, ui.HighlightCurrentWord, v => SetOverride(n => n.HighlightCurrentWord = v));
            Toggle(body, "Grey typed words, red wrong ones", null, o.WordMarks ?? ui.WordMarks, ui.WordMarks, v => SetOverride(n => n.WordMarks = v));

            // The typing rules: backspace, the input limit, and space.
            Section(body, "Typing rules", "Changing these makes the test differ from the exam. Your result will say so.");
            string back = o.Backspace ?? ui.Backspace;
            // The exam's own backspace rule is added to the choices when it is not one of them, so
            // it can always be selected again.
            var all = ScreenOverrides.BackspaceChoices.Contains(ui.Backspace) ? ScreenOverrides.BackspaceChoices : ScreenOverrides.BackspaceChoices.Concat(new[] { ui.Backspace }).ToArray();
            var combo = new ComboBox { MinWidth = 200 };
            foreach (var c in all) combo.Items.Add(new ComboBoxItem { Content = ScreenOverrides.BackspaceLabel(c) + (c == ui.Backspace ? " (exam)" : ""), Tag = c, IsSelected = c == back });
            // Reacts only when the choice differs from the current effective value, so reselecting
            // the current item saves nothing.
            combo.SelectionChanged += (s, e) => { var c = (string)((ComboBoxItem)combo.SelectedItem).Tag; if (c != (_over.Backspace ?? ui.Backspace)) SetOverride(n => n.Backspace = c); };
            // The hint names the exam's backspace rule when the choice differs from it.
            Row(body, "Backspace", back != ui.Backspace ? "Exam: " + ScreenOverrides.BackspaceLabel(ui.Backspace) : null, combo);

            Toggle(body, "Stop typing at the input limit", "After the word that crosses the exam's limit, only Backspace works.", o.StopAtLimit ?? ui.StopAtLimit, ui.StopAtLimit, v => SetOverride(n => n.StopAtLimit = v));

            Toggle(body, "Block a second space in a row", null, o.BlockDoubleSpace ?? ui.BlockDoubleSpace, ui.BlockDoubleSpace, v => SetOverride(n => n.BlockDoubleSpace = v));

            Section(body, "Sound", null);
            // ToggleSound flips the state, so it is called only when the new value differs.
            Toggle(body, "Key sound", null, _sound, null, v => { if (v != _sound) ToggleSound(); BuildDrawer(); });

            Section(body, "Exam hall", null);
            // Stored in the shared preferences for all exams; Update applies it on the next
            // repaint.
            Toggle(body, "Exam hall lock", "Windows key, Alt+Tab and Alt+F4 off while the clock runs.", Store.Prefs.HallLock, null, v => { Store.Prefs.HallLock = v; Store.SavePrefs(); BuildDrawer(); });

            Section(body, "Practice helpers", null);
            // Helpers change the colouring and submit rules, so the passage is repainted and the
            // layout rebuilt.
            Toggle(body, "Live speed, word count and word colours", "Not in the real exam. Also lets you submit early.", _helpers, null, v => { _helpers = v; _passageDirty = true; BuildLayout(); BuildDrawer(); });

            var changed = _over.RuleChanges(_examUi);
            // Lists the rule changes that make this test differ from the exam, using their English
            // labels.
            if (changed.Count > 0)
                body.Children.Add(new Border { BorderBrush = Ui.B("ExWarn"), BorderThickness = new Thickness(1), Background = Ui.B("ExWarnBg"), Padding = new Thickness(10, 6, 10, 6), Margin = new Thickness(0, 14, 0, 0), Child = Ui.Rich("**Custom rules:** " + string.Join(" · ", changed.Select(r => r.En)) + ".", 12, null) });
        }

        /// <summary>
        /// A heading in capitals with a rule line under it, and an optional note.
        /// </summary>
        private static void Section(Panel body, string title, string? note)
        {
            body.Children.Add(new TextBlock { Text = title.ToUpperInvariant(), FontSize = 11, FontWeight = FontWeights.Bold, Foreground = Brushes.DimGray, Margin = new Thickness(0, 16, 0, 2) });
            body.Children.Add(new Border { Height = 1, Background = new SolidColorBrush(Color.FromRgb(0xE5, 0xE5, 0xE5)), Margin = new Thickness(0, 0, 0, 4) });
            if (note != null) body.Children.Add(new TextBlock { Text = note, FontSize = 12, Foreground = Brushes.DimGray, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 4) });
        }

        /// <summary>The label of a settings row, with an optional hint under it.</summary>
        private static StackPanel Label(string label, string? hint, bool warnHint)
        {
            var left = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            left.Children.Add(new TextBlock { Text = label, FontSize = 13, TextWrapping = TextWrapping.Wrap });
            if (hint != null) left.Children.Add(new TextBlock { Text = hint, FontSize = 11, Foreground = warnHint ? Ui.B("ExWarn") : Brushes.DimGray, TextWrapping = TextWrapping.Wrap });
            return left;
        }

        /// <summary>
        /// Settings row with the control on the right; its hint always uses the warning colour,
        /// since rows pass one only to name the exam's value.
        /// </summary>
        private static void Row(Panel body, string label, string? hint, UIElement control)
        {
            var row = new DockPanel { Margin = new Thickness(0, 6, 0, 6) };
            DockPanel.SetDock(control, Dock.Right);
            row.Children.Add(control);
            row.Children.Add(Label(label, hint, true));
            body.Children.Add(row);
        }

        /// <summary>
        /// Draws a switch from two borders: the knob sits right when on. A click reports the
        /// opposite of the shown state. When exam is given and differs, an "Exam: On/Off" line is
        /// added.
        /// </summary>
        private static void Toggle(Panel body, string label, string? hint, bool on, bool? exam, Action<bool> set)
        {
            var row = new DockPanel { Margin = new Thickness(0, 6, 0, 6) };
            var knob = new Border { Width = 44, Height = 24, CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(1), Cursor = Cursors.Hand, VerticalAlignment = VerticalAlignment.Center, BorderBrush = on ? Ui.B("ExSubmit") : Brushes.Gray, Background = on ? Ui.B("ExSubmit") : new SolidColorBrush(Color.FromRgb(0xE5, 0xE5, 0xE5)) };
            knob.Child = new Border { Width = 18, Height = 18, CornerRadius = new CornerRadius(9), Background = Brushes.White, HorizontalAlignment = on ? HorizontalAlignment.Right : HorizontalAlignment.Left, Margin = new Thickness(2, 0, 2, 0) };
            knob.MouseLeftButtonUp += (s, e) => set(!on);
            DockPanel.SetDock(knob, Dock.Right);
            row.Children.Add(knob);

            var left = Label(label, hint, false);
            if (exam != null && on != exam.Value) left.Children.Add(new TextBlock { Text = "Exam: " + (exam.Value ? "On" : "Off"), FontSize = 11, Foreground = Ui.B("ExWarn") });
            row.Children.Add(left);
            body.Children.Add(row);
        }

        /// <summary>
        /// Reused across layouts; BuildLayout detaches and adds it again on top.
        /// </summary>
        private readonly TextBlock _toast = new TextBlock { Visibility = Visibility.Collapsed };
        /// <summary>
        /// Holds the warm-up end panel; stays empty and takes no space until ShowWarmupOver fills
        /// it.
        /// </summary>
        private readonly Border _warmEnd = new Border();

        /// <summary>
        /// A clickable underlined text used as a link in the paused card and warm-up panel.
        /// </summary>
        private static TextBlock Link(string text, Action click)
        {
            var t = new TextBlock { Text = text, TextDecorations = TextDecorations.Underline, Foreground = Brushes.DimGray, Margin = new Thickness(12, 0, 12, 0), Cursor = System.Windows.Input.Cursors.Hand, FontSize = 14 };
            t.MouseLeftButtonUp += (s, e) => click();
            return t;
        }

        /// <summary>
        /// Shared text style for the overlay cards: centred, wrapped, with a 10-pixel top gap.
        /// </summary>
        internal static TextBlock CardText(string text, double size, FontWeight w, Brush? fg = null) =>
            new TextBlock { Text = text, FontSize = size, FontWeight = w, Foreground = fg ?? Ui.B("ExText"), TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, Margin = new Thickness(0, 10, 0, 0) };

        /// <summary>
        /// Leaves without scoring: the session is discarded before the runner returns to the
        /// instructions.
        /// </summary>
        private void Leave()
        {
            _s.Discard();
            _timer.Stop();
            _lock.Set(false);
            _r.BackToInstructions();
        }

        /// <summary>
        /// The session's OnFinish handler: a warm-up shows its end panel and keeps the screen; a
        /// real test stops everything and hands the attempt to the runner.
        /// </summary>
        private void Finished(RawAttempt raw)
        {
            // Attach the server's start token to the attempt, waiting briefly if the request is still running.
            if (!_warmup)
            {
                // Waits up to 3 seconds only when no token is known yet and the request is still
                // running.
                if (_startToken == null && _startTask != null && !_startTask.IsCompleted)
                {
                    // Wait reports a failed request as an AggregateException, which is swallowed;
                    // the attempt then goes without a token.
                    try { _startTask.Wait(3000); } catch (AggregateException) { }
                }
                // The task result is read directly because its continuation runs on a pool thread
                // and may not have set _startToken yet.
                raw.StartToken = _startToken ?? (_startTask != null && _startTask.Status == System.Threading.Tasks.TaskStatus.RanToCompletion ? _startTask.Result : null);
            }
            _lock.Set(false);
            if (_warmup)
            {
                // Marks the warm-up as over; pause, submit and focus now stay off, and the timer
                // keeps running Update.
                _warmupOver = true;
                ShowWarmupOver();
                Update();
                return;
            }
            _timer.Stop();
            HallSound.Playing(false);
            Store.NoteFinish();
            // The unfinished copy is removed because this attempt is now complete.
            Store.ClearUnfinished(_exam.Slug, _variant.Id);
            // The list of changed typing rules is sent with the result, so it can say how the test
            // differed from the exam.
            var rules = _over.RuleChanges(_examUi);
            // Navigate out of the OnFinish delegate.
            Dispatcher.BeginInvoke(new Action(() => _r.Finished(raw, rules)));
        }

        /// <summary>
        /// Fills the bottom panel with the choice to start the real test or go back, and makes the
        /// box read-only so the warm-up text cannot change.
        /// </summary>
        private void ShowWarmupOver()
        {
            var inner = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            inner.Children.Add(new TextBlock { Text = "The warm-up is over. It is not scored.", FontWeight = FontWeights.Bold, FontSize = 16, HorizontalAlignment = HorizontalAlignment.Center });
            var go = new Button { Content = "Start Actual Test", Style = Ui.S(""), FontSize = 18, Padding = new Thickness(32, 12, 32, 12), Margin = new Thickness(0, 12, 0, 0), HorizontalAlignment = HorizontalAlignment.Center };
            // The timer stops before navigating, so this view does not keep ticking after it is
            // replaced.
            go.Click += (s, e) => { _timer.Stop(); _r.StartActualTest(); };
            inner.Children.Add(go);
            var back = Link("Back to the instructions", () => { _timer.Stop(); _r.BackToInstructions(); });
            back.HorizontalAlignment = HorizontalAlignment.Center;
            back.Margin = new Thickness(0, 12, 0, 0);
            inner.Children.Add(back);

            _warmEnd.Child = inner;
            _warmEnd.Background = Brushes.White;
            _warmEnd.BorderBrush = new SolidColorBrush(Color.FromRgb(0xD4, 0xD4, 0xD4));
            _warmEnd.BorderThickness = new Thickness(0, 1, 0, 0);
            _warmEnd.Padding = new Thickness(16, 20, 16, 20);
            _warmEnd.VerticalAlignment = VerticalAlignment.Bottom;
            _box.IsReadOnly = true;
            // Deferred to Input priority so the new button can take focus once it is in the tree.
            Dispatcher.BeginInvoke(new Action(() => go.Focus()), DispatcherPriority.Input);
        }
    }
}
