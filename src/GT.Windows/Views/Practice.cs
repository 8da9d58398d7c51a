/*
 * Builds the custom typing-practice screen, where the candidate picks a passage, a keyboard, a
 * duration, scoring rules and display settings, and then starts an ExamRunner built from that
 * configuration. The passage is a random server passage, pasted text, or text read from a file.
 * Every setting change goes through SetConfig, which saves the PracticeConfig, fetches a new
 * server passage only when the query key changes, and rebuilds either the whole column (Render) or
 * just the right-hand start card (RenderStart). Own texts move through three steps held in fields:
 * add (paste box or file picker, with cancellable async reading), check (an editable Draft) and
 * ready, where long texts are split into parts. Async passage loads are matched against a sequence
 * number and file reads against the current CancellationTokenSource, so results from older
 * operations are dropped. A finished run opens ResultView, whose retry and next callbacks come
 * back into this view.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Win32;
using Newtonsoft.Json;
using GT.Core.Models;
using GT.Core.Text;
using GT.Core.Typing;
using Gr = GT.Windows.Reader;

namespace GT.Windows.Views;

/// Custom practice: passage, keyboard, time, scoring rules, settings —
/// then run it through ExamRunner like any other exam.
public class PracticeView : UserControl
{
    /// <summary>
    /// Shared by every PracticeView instance and fetched once in Init; a failed fetch leaves an
    /// empty list, which Init treats like null and fetches again on the next view.
    /// </summary>
    static List<RuleSource>? _sources;

    /// <summary>
    /// The live practice settings; each change replaces the whole object (usually through With) and
    /// is saved at once by SetConfig.
    /// </summary>
    PracticeConfig _c;
    /// <summary>
    /// The last server passage loaded; Shown hides it whenever its language differs from the chosen
    /// keyboard's language, without discarding it.
    /// </summary>
    Passage? _passage;
    /// <summary>
    /// Incremented by each Load so that a slower, older load can tell that a newer one has started
    /// and drop its result.
    /// </summary>
    int _seq;
    /// <summary>
    /// Id of the chosen own text inside _texts; Chosen resolves it only while an own-text tab is
    /// open.
    /// </summary>
    string? _chosenId;
    /// <summary>
    /// _notKept: saving the text list failed. _gone: the own text asked for is no longer stored.
    /// _customTime: keeps the minute and second boxes open even for a preset duration. _adding:
    /// shows step 1 although a text is already chosen.
    /// </summary>
    bool _notKept, _gone, _customTime, _adding;
    /// <summary>
    /// While this is non-null, the own-text panel shows step 2, the check screen, for this draft.
    /// </summary>
    Draft? _draft;
    /// <summary>
    /// Error code from opening or reading a file; Say turns it into a message and it is cleared
    /// when a new pick or read starts.
    /// </summary>
    string? _fileError;
    /// <summary>
    /// Progress of the current open or read; while it is set, PickFile shows the progress card
    /// instead of the drop zone or page range.
    /// </summary>
    Gr.ReadProgress? _busy;
    /// <summary>
    /// A multi-page file kept open while the candidate chooses a page range; CloseFile disposes it.
    /// </summary>
    Gr.OpenedFile? _file;
    /// <summary>
    /// Token source of the latest open or read. Callbacks compare against it by reference, so an
    /// older operation that finishes late changes nothing.
    /// </summary>
    CancellationTokenSource? _stopRead;
    /// <summary>
    /// Id of the text whose delete button was pressed once and is waiting for confirmation.
    /// </summary>
    string? _sureDelete;
    /// <summary>
    /// Paused practice run shown in the banner; Render recomputes it from the store every time.
    /// </summary>
    UnfinishedTest? _unfinished;
    /// <summary>
    /// Server passage id passed to the constructor, used once by the first Load and then cleared.
    /// </summary>
    string? _wanted;

    /// <summary>
    /// Keyboard id requested by the caller, kept only if it is a known keyboard; it is applied in
    /// Init once the rule sources are known.
    /// </summary>
    readonly string? _kb;
    readonly ScrollViewer _scroll;
    /// <summary>
    /// The single column holding the whole page; Render clears it and rebuilds every child.
    /// </summary>
    readonly StackPanel _col = Ui.Column(1152);
    /// <summary>
    /// Right-hand card host that RenderStart refills and Stick moves down with the scroll.
    /// </summary>
    Border? _startHost;
    Grid? _grid;
    /// <summary>
    /// Query key of the last passage load started; LoadIfNeeded compares against it to skip repeat
    /// fetches.
    /// </summary>
    string? _queryKey;
    /// <summary>
    /// Memo for Parts, reused while _partsKey still matches the chosen text, its content and the
    /// part size and unit.
    /// </summary>
    List<string>? _partsCache;
    string? _partsKey;

    /// The most pages read from a file at once.
    const int LimitPages = 20;

    /// <summary>
    /// Constructor order matters: the saved config is read first, and an own-text id is resolved
    /// against _texts (filled by its field initializer beforehand). Render runs so the page shows
    /// at once, and then Init completes the setup in the background.
    /// </summary>
    public PracticeView(string? passageId = null, string? kb = null, string? ownTab = null)
    {
        _c = Store.PracticeConfig();
        // Unknown keyboard ids are dropped here, so Init never applies them.
        _kb = Practice.Keyboards.Any(k => k.Id == kb) ? kb : null;
        if (ownTab == "paste" || ownTab == "file") _from = ownTab;
        // ParseOwnId yields the stored text id and a part number. A found text gets that part and
        // opens on the paste tab. A missing text, or an own-style id that cannot be parsed, sets
        // _gone. Any other id is treated as a server passage id for the first load.
        var own = OwnText.ParseOwnId(passageId);
        if (own != null)
        {
            if (_texts.FirstOrDefault(x => x.Id == own.Value.Item1) is { } item)
            {
                // Only the in-memory item gets the part here; it is written to the store the next
                // time KeepTexts runs.
                item.Part = own.Value.Item2; _chosenId = item.Id; _from = "paste";
            }
            else { _gone = true; _from = "paste"; }
        }
        else if (OwnText.IsOwnId(passageId)) { _gone = true; _from = "paste"; }
        else _wanted = passageId;
        _scroll = Ui.Scroll(_col);
        // Each scroll change repositions the start card so it stays in view.
        _scroll.ScrollChanged += delegate { Stick(); };
        Content = _scroll;
        Render();
        // Init runs without being awaited; the constructor returns while the rule sources are
        // fetched.
        _ = Init();
    }

    /// <summary>
    /// Fetches the rule sources if needed and applies the requested keyboard. If the chosen own
    /// text's language differs from the keyboard's, it switches to that language's default
    /// keyboard: a Hindi text with qwerty selected moves to mangal-inscript. It then saves the
    /// config and forces the first passage load.
    /// </summary>
    async Task Init()
    {
        // Count == 0 also retries after an earlier failed fetch stored an empty list.
        if (_sources == null || _sources.Count == 0)
        {
            try { _sources = Practice.RuleSources(await Services.Api.Exams()); }
            catch (Exception) { _sources = new List<RuleSource>(); }
        }
        if (_kb != null) _c = Practice.WithKeyboard(_c, _kb, _sources);
        var own = _texts.FirstOrDefault(x => x.Id == _chosenId);
        if (own != null && Practice.LanguageOf(_c.Keyboard) != own.Language)
            _c = Practice.WithKeyboard(_c, own.Language == "hindi" ? "mangal-inscript" : "qwerty", _sources);
        Store.SavePracticeConfig(_c);
        // Clearing the key makes LoadIfNeeded start a load even if the key matches. No load could
        // run before this point because _sources was still null.
        _queryKey = null;
        LoadIfNeeded();
        Render();
    }

    /// <summary>
    /// The exam whose scoring rules _c.Rules names; null before the sources arrive or when standard
    /// scoring is chosen.
    /// </summary>
    RuleSource? Source => _sources == null ? null : Practice.FindSource(_sources, _c.Rules);

    /// <summary>
    /// render: false is used by the controls the candidate types in or drags (time boxes, target
    /// slider). Those controls live in the left column, so only the start card is rebuilt and the
    /// control keeps its focus and caret.
    /// </summary>
    void SetConfig(PracticeConfig c, bool render = true)
    {
        _c = c;
        Store.SavePracticeConfig(c);
        LoadIfNeeded();
        if (render) Render(); else RenderStart();
    }

    /// <summary>
    /// Does nothing until the sources are known. A new passage is fetched only when the query key
    /// changes, so toggles such as sound or highlighting keep the current passage.
    /// </summary>
    void LoadIfNeeded()
    {
        if (_sources == null) return;
        var key = Practice.Query(_c, Source).Key;
        if (key == _queryKey) return;
        _queryKey = key;
        _ = Load(null);
    }

    /// <summary>
    /// exclude is handed to RandomPassage; callers pass the current or finished passage's title so
    /// "another passage" does not repeat it.
    /// </summary>
    async Task Load(string? exclude)
    {
        // mine identifies this call; any later Load raises _seq, and this call then returns early
        // after its awaits.
        var mine = ++_seq;
        _loading = true;
        RenderStart();
        var q = Practice.Query(_c, Source);
        // The requested passage is taken once; every later load is random.
        var wanted = _wanted;
        _wanted = null;
        Passage? next = null;
        try
        {
            // The requested passage is used only if it has text and its language matches the
            // query; otherwise a random passage for the query is fetched.
            var one = wanted == null ? null : await Services.Api.Passage(wanted);
            next = one is { Language: var l, Text.Length: > 0 } && l == q.Language
                ? one : await Services.Api.RandomPassage(q, exclude);
        }
        catch { /* shows the empty message below */ }
        // A newer load has started, so this result is dropped and _loading stays true until that
        // newer load finishes.
        if (mine != _seq) return;
        _passage = next;
        _loading = false;
        RenderStart();
    }

    /// <summary>
    /// The passage source tab: "ours" for server passages, "paste" or "file" for own texts.
    /// </summary>
    string _from = "ours";
    List<OwnTextItem> _texts = Store.OwnTexts();
    string _paste = "";
    /// <summary>
    /// 1-based inclusive page range for a multi-page file; Widen keeps it inside the file and
    /// within LimitPages.
    /// </summary>
    int _rangeFrom = 1, _rangeTo = 1;

    /// <summary>
    /// Own texts count only on the paste or file tabs; on "ours" this is always null.
    /// </summary>
    OwnTextItem? Chosen => _from != "ours" ? _texts.FirstOrDefault(x => x.Id == _chosenId) : null;
    RuleSource? Rule
    {
        // The chosen exam's rules decide the part size only when the exam's language matches the
        // own text's language; otherwise the input limit is used.
        get { var s = Source; var o = Chosen; return s == null || o == null || s.Variant.Language != o.Language ? null : s; }
    }
    /// The size of one typeable part: the chosen exam's own, else the input limit.
    double PartSize => Rule == null ? _c.Limit : Rule.Variant.Passage.Size;
    /// <summary>
    /// Without exam rules the size is the input limit, counted in characters.
    /// </summary>
    string PartUnit => Rule == null ? "chars" : Rule.Variant.Passage.Unit;
    /// <summary>
    /// Parts are recomputed only when the text id, text, size or unit changes. For example,
    /// switching from standard scoring to an exam with a words-based passage changes the key and
    /// re-splits the text; re-rendering with nothing changed reuses the cached list.
    /// </summary>
    List<string> Parts
    {
        get
        {
            var o = Chosen;
            if (o == null) return new List<string>();
            var key = $"{o.Id}|{o.Text}|{PartSize}|{PartUnit}";
            if (key != _partsKey)
            {
                _partsKey = key;
                _partsCache = OwnText.SplitParts(o.Text, PartSize, PartUnit);
            }
            return _partsCache!;
        }
    }
    /// <summary>
    /// The list is swapped in before saving, so the screen shows the change even if saving fails;
    /// _notKept records the failure for the notice in Ready.
    /// </summary>
    void KeepTexts(List<OwnTextItem> list)
    {
        _texts = list;
        _notKept = !Store.SaveOwnTexts(list);
    }
    /// <summary>
    /// Stores the part on the chosen item itself and then saves the whole list.
    /// </summary>
    void SetPart(int part)
    {
        var o = Chosen;
        if (o == null) return;
        o.Part = part;
        KeepTexts(_texts);
    }

    /// <summary>
    /// The passage that Start would use, or null. The keyboard's language must match the passage's
    /// language, so changing keyboard can hide a passage without losing it. Own texts become a
    /// passage for their current part.
    /// </summary>
    Passage? Shown
    {
        get
        {
            var lang = Practice.LanguageOf(_c.Keyboard);
            if (_from == "ours")
                return _passage != null && _passage.Language == lang ? _passage : null;
            var o = Chosen;
            return o != null && o.Language == lang ? OwnText.OwnPassage(o, Parts, o.Part) : null;
        }
    }
    /// <summary>
    /// Only server passages load asynchronously; own texts are never busy.
    /// </summary>
    bool Busy => _from == "ours" && _loading;

    /// <summary>
    /// Builds the exam and variant from a config and its rule source. An empty list stands in for
    /// the sources when they are not loaded yet, so FindSource still gets a list.
    /// </summary>
    void Begin(PracticeConfig c, Passage passage, UnfinishedTest? resume = null)
    {
        var source = Practice.FindSource(_sources ?? new List<RuleSource>(), c.Rules);
        var (exam, variant) = Practice.Build(c, source);
        var runner = new ExamRunner(exam, variant, c.Keyboard, passage)
        {
            Preset = new RunOptions { Keyboard = c.Keyboard, OsInscript = c.OsInscript, Helpers = c.Helpers },
        };
        // Coming back without finishing clears the banner state; Render then reads any saved
        // paused test from the store again.
        runner.OnBack = delegate { _unfinished = null; Render(); MainWindow.Current.Show(this); };
        // The callbacks capture c and passage, not the current fields, so Retry repeats exactly
        // the run that just finished even if settings change later.
        runner.OnFinished = (raw, rules, kb) =>
        {
            var ctx = new ResultContext
            {
                Exam = exam, Variant = variant,
                PassageTitle = passage.Title,
                PassageId = passage.Id ?? passage.Slug,
                PassageCredit = passage.Credit,
                Keyboard = kb,
                Raw = raw, Rules = rules ?? new List<RuleChange>(),
                OnRetry = delegate { Begin(c, passage); },
                OnNext = delegate { Next(passage); },
            };
            MainWindow.Current.Show(new ResultView(ctx));
            // The config is saved against the history entry only when the context carries a
            // HistoryId after ResultView has been created.
            if (ctx.HistoryId != null) Store.SavePracticeRun(ctx.HistoryId, c);
        };
        // A paused test resumes from its saved state; otherwise the run starts fresh.
        if (resume != null) runner.ResumeSaved(resume);
        else runner.Start();
    }

    /// <summary>
    /// After a finished own passage, moves to the next part and wraps around. The stored part is
    /// clamped first because a re-split can leave it past the end: part 4 with 3 parts gives Min(4,
    /// 2) = 2, then (2 + 1) % 3 = 0, the first part. Server passages load a new one that excludes
    /// the finished title.
    /// </summary>
    void Next(Passage done)
    {
        var chosen = Chosen;
        if (chosen != null && OwnText.IsOwnId(done.Id))
            SetPart((Math.Min(chosen.Part, Parts.Count - 1) + 1) % Parts.Count);
        else if (_from == "ours") _ = Load(done.Title);
        Render();
        MainWindow.Current.Show(this);
        _scroll.ScrollToTop();
    }

    /// Waits up to ten seconds for a passage to be ready, then starts.
    public async Task StartWhenReady()
    {
        // Checks every 100 ms at most 100 times, about ten seconds; Start checks again itself and
        // does nothing if no passage is ready by then.
        for (int i = 0; i < 100 && (Shown == null || Busy); i++) await Task.Delay(100);
        Start();
    }

    /// <summary>
    /// Starts only with a shown passage and no load in progress; the Start button's enabled state
    /// follows the same rule.
    /// </summary>
    void Start()
    {
        var passage = Shown;
        if (passage == null || Busy) return;
        Begin(_c, passage);
    }

    // ---- Render ---------------------------------------------------------

    void Render()
    {
        // A saved paused test is offered only if it used the same keyboard and the same duration
        // in whole seconds: a 10-minute config needs DurationSec 600.
        var u = Store.GetUnfinished("practice", "custom");
        _unfinished = u != null && u.Keyboard == _c.Keyboard && u.DurationSec == Js.Round(_c.DurationMin * 60) ? u : null;
        // Everything is rebuilt from fields, so any state not kept in a field (focus, caret,
        // scroll inside boxes) is lost on each Render.
        _col.Children.Clear();
        _col.Children.Add(Ui.H1(L.T("Custom typing practice", "कस्टम टाइपिंग अभ्यास")));
        var intro = Ui.Text(L.T("Type our passages or your own: paste a paragraph, or use a PDF, Word file or photo. Pick your keyboard, change any rule, and start.", "हमारे पैसेज टाइप करें या अपने: पैराग्राफ़ पेस्ट करें, या PDF, Word फ़ाइल या फ़ोटो लें। कीबोर्ड चुनें, जो नियम चाहें बदलें और शुरू करें।"), 16, FontWeights.SemiBold, "Muted", true);
        intro.MaxWidth = 672;
        intro.HorizontalAlignment = HorizontalAlignment.Left;
        intro.Margin = new(0, 8, 0, 0);
        _col.Children.Add(intro);

        if (_unfinished != null)
        {
            var banner = new Grid();
            banner.ColumnDefinitions.Add(new ColumnDefinition());
            banner.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var label = Ui.Text(L.T("You have a paused test: " + _unfinished.Passage?.Title + ".", "आपका एक रुका हुआ टेस्ट है: " + _unfinished.Passage?.Title + "।"), 14, FontWeights.Bold, "InkStrong", true);
            label.VerticalAlignment = VerticalAlignment.Center;
            banner.Children.Add(label);
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new(12, 0, 0, 0) };
            // The paused test is captured so Continue uses this snapshot even after _unfinished is
            // recomputed.
            var paused = _unfinished;
            buttons.Children.Add(Small(Ui.Button(L.T("Continue", "जारी रखें"), "BtnPrimary", delegate
            {
                // Resuming keeps the current config but takes OsInscript and Helpers from the
                // paused test, along with its passage and saved state.
                Begin(_c.With(x => { x.OsInscript = paused.OsInscript; x.Helpers = paused.Helpers; }), paused.Passage, paused);
            })));
            // Discarding clears the store entry, and the re-render then finds no paused test to
            // show.
            var discard = Small(Ui.Button(L.T("Discard", "हटाएँ"), "BtnSecondary", delegate { Store.ClearUnfinished("practice", "custom"); Render(); }));
            discard.Margin = new(8, 0, 0, 0);
            buttons.Children.Add(discard);
            Grid.SetColumn(buttons, 1);
            banner.Children.Add(buttons);
            _col.Children.Add(new Border
            {
                Margin = new(0, 20, 0, 0), Padding = new(16),
                CornerRadius = new(16), BorderThickness = new(2), BorderBrush = Ui.B("Blue"), Background = Ui.B("BlueSoft"),
                Child = banner,
            });
        }

        // Left column twice as wide as the right, with a 24px gap and a 280px minimum for the
        // start card.
        _grid = new Grid { Margin = new(0, 24, 0, 0) };
        _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
        _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
        _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 280 });

        var left = new StackPanel();
        left.Children.Add(Section("📖", L.T("Passage", "पैसेज"), PassageSection()));
        left.Children.Add(Section("⌨", L.T("Language and keyboard", "भाषा और कीबोर्ड"), KeyboardSection()));
        left.Children.Add(Section("⏱", L.T("Time", "समय"), TimeSection()));
        left.Children.Add(Section("🏆", L.T("Scoring rules", "अंक देने के नियम"), RulesSection()));
        left.Children.Add(Section("⚙", L.T("Advanced settings", "एडवांस सेटिंग"), AdvancedSection()));
        _grid.Children.Add(left);

        // The right column follows the scroll so the summary and Start stay in view.
        _startHost = new Border { VerticalAlignment = VerticalAlignment.Top, RenderTransform = new TranslateTransform() };
        // _startHost is recreated on each Render; RenderStart fills it at the end of this method.
        Grid.SetColumn(_startHost, 2);
        _grid.Children.Add(_startHost);
        _col.Children.Add(_grid);
        _col.Children.Add(Faq());
        // The card host is created above before RenderStart fills it; RenderStart returns early if
        // the host does not exist yet.
        RenderStart();
    }

    /// <summary>
    /// Shrinks a standard button's padding and font for rows of small actions.
    /// </summary>
    static Button Small(Button b)
    {
        b.Padding = new(16, 8, 16, 10); b.FontSize = 13;
        return b;
    }

    /// Keeps the start panel in view while the candidate scrolls the passage
    /// box; never more than the left column is tall, never before the top.
    void Stick()
    {
        // Layout is not ready before the grid is loaded, so nothing is moved then.
        if (_startHost == null || _grid == null || !_grid.IsLoaded) return;
        double top;
        // TransformToAncestor throws InvalidOperationException when the grid is no longer inside
        // the scroll viewer, for example during a rebuild, and then nothing is moved.
        try { top = _grid.TransformToAncestor(_scroll).Transform(new Point(0, 0)).Y; }
        catch (InvalidOperationException) { return; }
        // max keeps the card's bottom level with the grid's bottom, so it never hangs below the
        // left column.
        var max = _grid.ActualHeight - _startHost.ActualHeight;
        // top is the grid's offset inside the viewport. After scrolling until top is -276, y = 24
        // - (-276) = 300, which puts the card 24px below the viewport top. y is clamped to 0 while
        // the grid is still below the top edge and to max at the end of the column.
        var y = Math.Max(0, Math.Min(max, 24 - top));
        ((TranslateTransform)_startHost.RenderTransform).Y = y;
    }

    /// <summary>
    /// Wraps a section body in a card under an icon and title; the body's own margin is replaced by
    /// a 16px top gap.
    /// </summary>
    UIElement Section(string icon, string title, UIElement body)
    {
        var head = new StackPanel { Orientation = Orientation.Horizontal };
        head.Children.Add(Ui.Text(icon, 18, FontWeights.Bold, "Blue"));
        var t = Ui.Text(title, 18, FontWeights.Black, "InkStrong");
        t.Margin = new(8, 0, 0, 0);
        head.Children.Add(t);
        var stack = new StackPanel();
        stack.Children.Add(head);
        if (body is FrameworkElement fe) fe.Margin = new(0, 16, 0, 0);
        stack.Children.Add(body);
        var card = Ui.Card(stack, new(24));
        card.Margin = new(0, 0, 0, 24);
        return card;
    }

    /// <summary>
    /// en-IN uses Indian digit grouping, so 1234567 is shown as 12,34,567.
    /// </summary>
    static string Num(double n) => n.ToString("#,##0", new CultureInfo("en-IN"));
    static int Words(string s) => Js.SplitWords(s).Count;
    /// <summary>
    /// Any unit other than "words", including "chars", is labelled as keystrokes.
    /// </summary>
    string Unit(double n, string u) => Num(n) + " " + (u == "words" ? L.T("words", "शब्द") : L.T("keystrokes", "की-स्ट्रोक"));

    // ---- Controls -------------------------------------------------------

    static Border Choice(string label, bool on, Action click, string? note = null, bool big = false)
    {
        var stack = new StackPanel();
        stack.Children.Add(Ui.Text(label, big ? 15 : 13, big ? FontWeights.Black : FontWeights.ExtraBold, on ? "Blue" : (big ? "InkStrong" : "Ink"), true));
        if (note != null)
        {
            var n = Ui.Text(note, 12, FontWeights.SemiBold, "Muted", true);
            n.Margin = new(0, 2, 0, 0);
            stack.Children.Add(n);
        }
        var border = new Border
        {
            CornerRadius = new(big ? 16 : 12), BorderThickness = new(2, 2, 2, 4),
            BorderBrush = Ui.B(on ? "Blue" : "Line"),
            Background = on ? Ui.B("BlueSoft") : Brushes.White,
            Padding = big ? new(16) : new(12, 7, 12, 7),
            Margin = new(0, 0, 8, 8),
            Cursor = System.Windows.Input.Cursors.Hand,
            Child = stack,
        };
        border.MouseEnter += delegate { if (!on) border.Background = Ui.B("Surface2"); };
        border.MouseLeave += delegate { if (!on) border.Background = Brushes.White; };
        border.MouseLeftButtonUp += delegate { click(); };
        return border;
    }

    /// <summary>
    /// Equals compares the boxed values, so doubles and strings match by value; each option's
    /// lambda captures its own v.
    /// </summary>
    static WrapPanel Chips<T>(T value, IEnumerable<(T value, string label)> options, Action<T> onChange)
    {
        var wrap = new WrapPanel();
        foreach (var (v, label) in options) wrap.Children.Add(Choice(label, Equals(value, v), () => onChange(v)));
        return wrap;
    }

    /// <summary>
    /// A toggle row whose click calls onChange with the opposite of the value it was built with. It
    /// reflects a new state only after the caller rebuilds it.
    /// </summary>
    static Border Switch(bool on, Action<bool> onChange, string label, string? hint = null)
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var text = new StackPanel();
        text.Children.Add(Ui.Text(label, 14, FontWeights.ExtraBold, "Ink", true));
        if (hint != null)
        {
            var h = Ui.Text(hint, 12, FontWeights.SemiBold, "Muted", true);
            h.Margin = new(0, 2, 0, 0);
            text.Children.Add(h);
        }
        grid.Children.Add(text);
        var knob = new Ellipse { Width = 20, Height = 20, Fill = Brushes.White, HorizontalAlignment = on ? HorizontalAlignment.Right : HorizontalAlignment.Left, Margin = new(4) };
        var track = new Border { Width = 48, Height = 28, CornerRadius = new(14), Background = Ui.B(on ? "Primary" : "LineStrong"), Child = knob, VerticalAlignment = VerticalAlignment.Top, Margin = new(12, 2, 0, 0) };
        Grid.SetColumn(track, 1);
        grid.Children.Add(track);
        var outer = new Border { CornerRadius = new(12), BorderThickness = new(2), BorderBrush = Ui.B("Line"), Background = Brushes.White, Padding = new(12, 10, 12, 10), Margin = new(0, 0, 8, 8), Cursor = System.Windows.Input.Cursors.Hand, Child = grid };
        outer.MouseLeftButtonUp += delegate { onChange(!on); };
        return outer;
    }

    /// <summary>
    /// The tone picks the colours: "info" blue and "bad" red, with every other value drawn as the
    /// orange warning. The body goes beside the mark in the second column.
    /// </summary>
    static Border Note(UIElement body, string tone = "warn")
    {
        var (accent, soft, ink) = tone switch { "info" => ("Blue", "BlueSoft", "Blue"), "bad" => ("Red", "RedSoft", "Red"), _ => ("Orange", "YellowSoft", "Orange") };
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        var mark = Ui.Text("⚠", 15, FontWeights.Bold, ink);
        mark.Margin = new(0, 0, 8, 0);
        grid.Children.Add(mark);
        Grid.SetColumn(body, 1);
        grid.Children.Add(body);
        return new Border
        {
            CornerRadius = new(12), BorderThickness = new(2), BorderBrush = Ui.B(accent), Background = Ui.B(soft),
            Padding = new(12), Margin = new(0, 0, 0, 12), Child = grid,
        };
    }
    /// <summary>
    /// Shorthand that wraps plain text as a bold wrapped body for Note.
    /// </summary>
    static Border Note(string text, string tone = "warn") => Note(Ui.Text(text, 14, FontWeights.Bold, "InkStrong", true), tone);

    /// <summary>
    /// Field caption with a small gap below.
    /// </summary>
    static TextBlock Label(string text)
    {
        var t = Ui.Text(text, 14, FontWeights.ExtraBold, "Ink", true);
        t.Margin = new(0, 0, 0, 6);
        return t;
    }

    /// <summary>
    /// The Hindi path formats whole seconds: 1.5 minutes gives 90 s, shown as 1 मिनट 30 सेकंड; 0.5
    /// minutes gives 30 सेकंड; exact minutes omit the seconds part.
    /// </summary>
    static string FmtDuration(double min)
    {
        if (!L.Hi) return Practice.FmtDuration(min);

        var s = (long)Js.Round(min * 60);
        if (s < 60) return $"{s} सेकंड";
        var m = s / 60; var r = s % 60;
        return $"{m} मिनट{(r != 0 ? $" {r} सेकंड" : "")}";
    }

    /// <summary>
    /// In Hindi, any value not listed gets the last label; English reads Practice.BackspaceLabel.
    /// </summary>
    static string BackspaceLabel(string b) => L.Hi ? b switch
    {
        "allowed" => "चालू",
        "disabled" => "बंद",
        "current-word" => "सिर्फ़ मौजूदा शब्द",
        _ => "मौजूदा और पिछला शब्द",
    } : Practice.BackspaceLabel[b];

    /// <summary>
    /// Text that acts as a link: underlined on hover, calls click on mouse-up.
    /// </summary>
    static TextBlock Link(string text, Action click, string brush = "Blue")
    {
        var t = Ui.Text(text, 14, FontWeights.Black, brush);
        t.Cursor = System.Windows.Input.Cursors.Hand;
        t.MouseEnter += delegate { t.TextDecorations = TextDecorations.Underline; };
        t.MouseLeave += delegate { t.TextDecorations = null; };
        t.MouseLeftButtonUp += delegate { click(); };
        return t;
    }

    /// <summary>
    /// Each item carries its value in Tag. The handler is attached after the items are added, so
    /// the initial IsSelected does not fire onChange, and choosing the value already set is
    /// ignored.
    /// </summary>
    static ComboBox Select<T>(T value, IEnumerable<(T value, string label)> options, Action<T> onChange)
    {
        var cb = new ComboBox { FontSize = 14, Padding = new(10, 8, 10, 8), MinHeight = 40 };
        foreach (var (v, label) in options)
            cb.Items.Add(new ComboBoxItem { Content = label, Tag = v, IsSelected = Equals(v, value) });
        cb.SelectionChanged += delegate
        {
            if (cb.SelectedItem is ComboBoxItem { Tag: T t } && !Equals(t, value)) onChange(t);
        };
        return cb;
    }

    /// <summary>
    /// Three tabs for the passage source. Switching tab clears the missing-text note, the file
    /// error, the adding flag and any draft before re-rendering.
    /// </summary>
    UIElement PassageSection()
    {
        var stack = new StackPanel();
        var tabs = new UniformGrid { Columns = 3 };
        foreach (var (id, icon, t, n) in new[]
        {
            ("ours", "📖", L.T("Our passages", "हमारे पैसेज"), L.T("Ready to type", "टाइप करने को तैयार")),
            ("paste", "📋", L.T("Paste text", "टेक्स्ट पेस्ट करें"), L.T("Your own paragraph", "आपका अपना पैराग्राफ़")),
            ("file", "📄", L.T("Upload a file", "फ़ाइल से लें"), L.T("PDF, Word or photo", "PDF, Word या फ़ोटो")),
        })
        {
            var choice = Choice(icon + "  " + t, _from == id, delegate { _from = id; _gone = false; _fileError = null; _adding = false; _draft = null; Render(); }, n);
            choice.Padding = new(12);
            tabs.Children.Add(choice);
        }
        stack.Children.Add(tabs);

        // Shown when the constructor was asked for an own text that is no longer stored.
        if (_gone) stack.Children.Add(Note(L.T("That text is not on this computer any more (own texts are kept only where they were added). Add it again to retake it.", "वह टेक्स्ट अब इस कंप्यूटर में नहीं है (अपने टेक्स्ट सिर्फ़ वहीं रहते हैं जहाँ जोड़े गए)। फिर से देने के लिए उसे दोबारा जोड़ें।")));
        if (_from == "ours")
        {
            var hint = Ui.Text(L.T("We pick a passage in your language. Want to practise your own? Paste it or upload a file.", "हम आपकी भाषा का पैसेज चुनते हैं। अपना टाइप करना है? पेस्ट करें या फ़ाइल से लें।"), 14, FontWeights.SemiBold, "Muted", true);
            hint.Margin = new(0, 8, 0, 0);
            stack.Children.Add(hint);
        }
        else
            stack.Children.Add(OwnPanel());
        return stack;
    }

    /// <summary>
    /// One large choice per keyboard; picking one goes through Practice.WithKeyboard with the known
    /// sources. The extra switch appears only for mangal-inscript.
    /// </summary>
    UIElement KeyboardSection()
    {
        var stack = new StackPanel();
        var grid = new UniformGrid { Columns = 2 };
        foreach (var k in Practice.Keyboards)
        {
            var kb = k.Id;
            // kb is copied per iteration so each choice's delegate applies its own keyboard.
            grid.Children.Add(Choice(L.T(k.En, k.Hi), _c.Keyboard == kb, delegate { SetConfig(Practice.WithKeyboard(_c, kb, _sources ?? new List<RuleSource>())); }, L.T(k.NoteEn, k.NoteHi), big: true));
        }
        stack.Children.Add(grid);
        if (_c.Keyboard == "mangal-inscript")
        {
            var os = Switch(_c.OsInscript, v => SetConfig(_c.With(x => x.OsInscript = v)), L.T("My computer already types Hindi (Windows Inscript)", "मेरा कंप्यूटर पहले से हिंदी टाइप करता है (Windows इनस्क्रिप्ट)"), L.T("Leave it off and we turn your English keyboard into Inscript.", "बंद रखें, तो हम आपके अंग्रेज़ी कीबोर्ड को इनस्क्रिप्ट बना देंगे।"));
            os.Margin = new(0, 8, 8, 0);
            stack.Children.Add(os);
        }
        return stack;
    }

    /// <summary>
    /// Preset chips plus a Custom chip. -1 stands for Custom, so a duration that is not a preset
    /// lights the Custom chip.
    /// </summary>
    UIElement TimeSection()
    {
        var stack = new StackPanel();
        var preset = Practice.Durations.Contains(_c.DurationMin) && !_customTime;
        var options = Practice.Durations.Select(d => (d, FmtDuration(d))).Concat(new[] { (-1.0, L.T("Custom", "अपना समय")) });
        stack.Children.Add(Chips(preset ? _c.DurationMin : -1.0, options, v =>
        {
            // Choosing Custom only opens the boxes; the duration stays as it was until the boxes
            // change it.
            if (v == -1) { _customTime = true; Render(); return; }
            _customTime = false;
            SetConfig(_c.With(x => x.DurationMin = v));
        }));
        // The boxes also open for a saved duration that is not a preset, for example 7.5 minutes
        // from an earlier custom entry.
        if (_customTime || !preset)
        {
            var row = new WrapPanel { Margin = new(0, 12, 0, 0) };
            // The boxes start from the current duration in seconds: 2.5 minutes gives 2 and 30.
            var total = (long)Js.Round(_c.DurationMin * 60);
            var min = new TextBox { Style = Ui.S("Field"), Width = 96, Text = (total / 60).ToString() };
            var sec = new TextBox { Style = Ui.S("Field"), Width = 96, Text = (total % 60).ToString() };
            void apply()
            {
                // A box that fails to parse counts as 0. Invariant parsing accepts "1.5" minutes.
                double.TryParse(min.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var a);
                double.TryParse(sec.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var b);
                // Clamped to 10 seconds through 3 hours. Minutes 2 and seconds 30 give 150 s, or
                // 2.5 minutes; 0 and 5 give 10 s; 200 minutes gives 12000 s, cut to 10800.
                var all = Math.Min(10800, Math.Max(10, Js.Round(a * 60 + b)));
                // Saved without a full rebuild so the box being typed in keeps focus.
                SetConfig(_c.With(x => x.DurationMin = all / 60), render: false);
            }
            min.TextChanged += delegate { apply(); };
            sec.TextChanged += delegate { apply(); };
            // On leaving a box, both boxes are rewritten from the clamped saved value: a typed 0
            // and 5 becomes 0 and 10.
            void put()
            {
                var all = (long)Js.Round(_c.DurationMin * 60);
                min.Text = (all / 60).ToString();
                sec.Text = (all % 60).ToString();
            }
            min.LostFocus += delegate { put(); };
            sec.LostFocus += delegate { put(); };
            foreach (var (label, box) in new[] { (L.T("Minutes", "मिनट"), min), (L.T("Seconds", "सेकंड"), sec) })
            {
                var col = new StackPanel { Margin = new(0, 0, 12, 0) };
                col.Children.Add(Label(label));
                col.Children.Add(box);
                row.Children.Add(col);
            }
            var hint = Ui.Text(L.T("From 10 seconds to 3 hours.", "10 सेकंड से 3 घंटे तक।"), 12, FontWeights.SemiBold, "Muted");
            hint.VerticalAlignment = VerticalAlignment.Bottom;
            hint.Margin = new(0, 0, 0, 10);
            row.Children.Add(hint);
            stack.Children.Add(row);
        }
        return stack;
    }

    /// <summary>
    /// Builds the scoring picker: standard net speed, a disabled heading, then only the exams whose
    /// variant matches the keyboard's language.
    /// </summary>
    UIElement RulesSection()
    {
        var stack = new StackPanel();
        var source = Source;
        var language = Practice.LanguageOf(_c.Keyboard);
        stack.Children.Add(Label(L.T("Score like", "किस तरह जाँचें")));
        var cb = new ComboBox { FontSize = 14, Padding = new(10, 8, 10, 8), MinHeight = 40 };
        cb.Items.Add(new ComboBoxItem { Content = L.T("Standard: net speed", "स्टैंडर्ड: नेट स्पीड"), Tag = "standard", IsSelected = source == null });
        cb.Items.Add(new ComboBoxItem { Content = L.T("Copy an exam's rules", "किसी परीक्षा के नियम लें"), IsEnabled = false, FontWeight = FontWeights.Bold });
        foreach (var s in (_sources ?? new List<RuleSource>()).Where(x => x.Variant.Language == language))
            cb.Items.Add(new ComboBoxItem { Content = "    " + s.ShortName + " · " + s.Variant.Label, Tag = s.Key, IsSelected = source != null && source.Key == s.Key });
        cb.SelectionChanged += delegate
        {
            // The heading has no string Tag, so it falls out here, as does re-selecting the
            // current choice.
            if (cb.SelectedItem is not ComboBoxItem { Tag: string key } || key == (source?.Key ?? "standard")) return;
            // Practice.ApplySource derives the new config from the exam found by key.
            SetConfig(Practice.ApplySource(_c, Practice.FindSource(_sources!, key)));
        };
        stack.Children.Add(cb);

        var note = new TextBlock { FontSize = 12, FontWeight = FontWeights.SemiBold, Foreground = Ui.B("Muted"), TextWrapping = TextWrapping.Wrap, Margin = new(0, 8, 0, 0) };
        if (source != null)
        {
            note.Inlines.Add(new Run(L.T("Scored with " + source.ShortName + "'s formula. Its time and screen settings were copied; you can still change them. ", source.ShortName + " के फ़ॉर्मूले से जाँच। इसका समय और स्क्रीन सेटिंग ले ली गई है; आप अब भी बदल सकते हैं। ")));
            var link = new Hyperlink(new Run(L.T("Exam details", "परीक्षा की जानकारी"))) { FontWeight = FontWeights.Black, Foreground = Ui.B("Blue") };
            var slug = source.Slug;
            // Exams are fetched on click, and the exam page opens only if one with the same slug
            // is found.
            link.Click += async delegate
            {
                var exams = await Services.Api.Exams();
                if (exams.FirstOrDefault(x => x.Slug == slug) is { } e) MainWindow.Current.Show(new ExamView(e));
            };
            note.Inlines.Add(link);
        }
        else note.Text = L.T("Net speed = (keystrokes ÷ 5 − mistakes) ÷ minutes. A half mistake (capital, punctuation, spacing) counts 0.5.", "नेट स्पीड = (की-स्ट्रोक ÷ 5 − गलतियाँ) ÷ मिनट। आधी गलती (कैपिटल, विराम चिह्न, स्पेस) 0.5 गिनी जाती है।");
        stack.Children.Add(note);

        var targetLabel = Label(L.T("Target speed: " + Js.ToJsString(_c.TargetWpm) + " wpm", "लक्ष्य स्पीड: " + Js.ToJsString(_c.TargetWpm) + " wpm"));
        targetLabel.Margin = new(0, 16, 0, 6);
        stack.Children.Add(targetLabel);
        // Whole numbers from 10 to 80 wpm, snapping to each tick.
        var slider = new Slider { Minimum = 10, Maximum = 80, SmallChange = 1, LargeChange = 5, IsSnapToTickEnabled = true, TickFrequency = 1, Value = _c.TargetWpm, Foreground = Ui.B("Primary") };
        slider.ValueChanged += delegate
        {
            // The label is updated directly because the config is saved without a rebuild, which
            // keeps the slider being dragged.
            targetLabel.Text = L.T("Target speed: " + Js.ToJsString(slider.Value) + " wpm", "लक्ष्य स्पीड: " + Js.ToJsString(slider.Value) + " wpm");
            SetConfig(_c.With(x => x.TargetWpm = slider.Value), render: false);
        };
        stack.Children.Add(slider);

        // An exam's passage has its own size, so it offers stopping at that size; standard scoring
        // offers the input limit instead.
        if (source != null)
        {
            var stop = Switch(_c.StopAtLimit, v => SetConfig(_c.With(x => x.StopAtLimit = v)), L.T("Stop at the exam's limit (" + Unit(source.Variant.Passage.Size, source.Variant.Passage.Unit) + ")", "परीक्षा की सीमा पर रोकें (" + Unit(source.Variant.Passage.Size, source.Variant.Passage.Unit) + ")"), L.T("Typing keys stop working after the word that crosses the limit. Backspace still works.", "सीमा पार करने वाले शब्द के बाद टाइपिंग रुक जाती है। बैकस्पेस चलता है।"));
            stop.Margin = new(0, 16, 8, 0);
            stack.Children.Add(stop);
        }
        else
        {
            var limitLabel = Label(L.T("Input limit", "टाइपिंग सीमा"));
            limitLabel.Margin = new(0, 16, 0, 6);
            stack.Children.Add(limitLabel);
            // A limit of 0 or less is labelled as no limit.
            stack.Children.Add(Select(_c.Limit, Practice.Limits.Select(n => (n, n > 0 ? Unit(n, "chars") : L.T("No limit (the passage repeats)", "कोई सीमा नहीं (पैसेज दोहराया जाता है)"))), v => SetConfig(_c.With(x => x.Limit = v))));
        }
        return stack;
    }

    /// <summary>
    /// Screen look, backspace rule and toggles all go through SetConfig. The hall sound is kept by
    /// HallSound itself rather than in _c.
    /// </summary>
    UIElement AdvancedSection()
    {
        var stack = new StackPanel();
        stack.Children.Add(Label(L.T("Screen", "स्क्रीन")));
        stack.Children.Add(Chips(_c.Look, new[] { ("tcs", "TCS iON (SSC, RRB, CAPF)"), ("standard", L.T("Standard (UPSSSC, UP Police, courts)", "स्टैंडर्ड (UPSSSC, UP पुलिस, कोर्ट)")) }, v => SetConfig(_c.With(x => x.Look = v))));
        var bs = Label(L.T("Backspace", "बैकस्पेस"));
        bs.Margin = new(0, 12, 0, 6);
        stack.Children.Add(bs);
        stack.Children.Add(Select(_c.Backspace, Practice.Backspaces.Select(b => (b, BackspaceLabel(b))), v => SetConfig(_c.With(x => x.Backspace = v))));
        var grid = new UniformGrid { Columns = 2, Margin = new(0, 16, 0, 0) };
        grid.Children.Add(Switch(_c.Highlight, v => SetConfig(_c.With(x => x.Highlight = v)), L.T("Highlight the current word", "मौजूदा शब्द हाइलाइट करें")));
        grid.Children.Add(Switch(_c.WordMarks, v => SetConfig(_c.With(x => x.WordMarks = v)), L.T("Mark typed words", "टाइप किए शब्द चिह्नित करें"), L.T("Grey when typed, red when wrong", "टाइप होने पर धूसर, गलत होने पर लाल")));
        grid.Children.Add(Switch(_c.BlockDoubleSpace, v => SetConfig(_c.With(x => x.BlockDoubleSpace = v)), L.T("Block double space", "डबल स्पेस रोकें"), L.T("A second space in a row doesn't type", "लगातार दूसरा स्पेस टाइप नहीं होता")));
        grid.Children.Add(Switch(_c.Helpers, v => SetConfig(_c.With(x => x.Helpers = v)), L.T("Practice helpers", "अभ्यास सहायक"), L.T("Live speed, word count, Submit any time. The clock starts at your first key.", "लाइव स्पीड, शब्द गिनती, कभी भी सबमिट। घड़ी पहली की दबाने पर चलती है।")));
        grid.Children.Add(Switch(_c.Sound, v => SetConfig(_c.With(x => x.Sound = v)), L.T("Key sound", "की की आवाज़")));
        grid.Children.Add(Switch(Windows.Typing.HallSound.On, v => Windows.Typing.HallSound.Switch(v, 4), L.T("Exam hall sound", "परीक्षा हॉल की आवाज़"), L.T("Other candidates typing around you", "आपके आसपास दूसरे उम्मीदवारों की टाइपिंग")));
        grid.Children.Add(Switch(_c.Fullscreen, v => SetConfig(_c.With(x => x.Fullscreen = v)), L.T("Full screen", "फ़ुल स्क्रीन")));
        stack.Children.Add(grid);

        // Resetting keeps the keyboard and OsInscript, sets the target from that keyboard's
        // default, and takes every other setting from Practice.Default.
        var reset = Link("↺  " + L.T("Back to standard settings", "स्टैंडर्ड सेटिंग पर लौटें"), () => SetConfig(Practice.Default.With(x => { x.Keyboard = _c.Keyboard; x.OsInscript = _c.OsInscript; x.TargetWpm = Practice.DefaultTarget(_c.Keyboard); })), "Muted");
        reset.Margin = new(0, 8, 0, 0);
        stack.Children.Add(reset);
        return stack;
    }

    // ---- The right column: what will be typed, and Start -----------------

    bool _loading = true;

    /// <summary>
    /// Rebuilds only the right-hand card: passage preview, another-passage or next-part link,
    /// settings summary and Start. It runs after each load and after settings changed with render:
    /// false.
    /// </summary>
    void RenderStart()
    {
        if (_startHost == null) return;
        var col = new StackPanel();
        col.Children.Add(Ui.Eyebrow(L.T("Passage", "पैसेज")));
        var p = Shown;
        var hindi = Practice.LanguageOf(_c.Keyboard) == "hindi";
        // A grey placeholder stands in while a server passage loads and nothing can be shown yet.
        if (Busy && p == null)
            col.Children.Add(new Border { Height = 64, CornerRadius = new(12), Background = Ui.B("Surface2"), Margin = new(0, 8, 0, 0) });
        else if (p != null)
        {
            var title = Ui.Text(p.Title, 15, FontWeights.Black, "InkStrong", true);
            title.Margin = new(0, 4, 0, 0);
            // The preview uses at most 400 characters, then trims to about three lines with an
            // ellipsis.
            var text = Ui.Text(p.Text.Length > 400 ? p.Text.Substring(0, 400) : p.Text, 13, FontWeights.SemiBold, "Muted", true);
            text.MaxHeight = 60;
            text.TextTrimming = TextTrimming.WordEllipsis;
            text.Margin = new(0, 4, 0, 0);
            if (hindi) { title.FontFamily = Ui.F("Hindi"); text.FontFamily = Ui.F("Hindi"); }
            col.Children.Add(title);
            col.Children.Add(text);
        }
        else if (_from != "ours")
            col.Children.Add(Ui.Text(Chosen == null ? L.T("Add your own text first.", "पहले अपना टेक्स्ट जोड़ें।") : L.T("Choose a keyboard of the passage's language.", "पैसेज की भाषा का कीबोर्ड चुनें।"), 14, FontWeights.Bold, "Ink", true));
        else
            col.Children.Add(Ui.Text(L.T("No passage found. Try again.", "पैसेज नहीं मिला। फिर से कोशिश करें।"), 14, FontWeights.Bold, "Red", true));

        // Server passages fetch another one that excludes the current title. Own texts with more
        // than one part step to the next part and wrap around, with the same clamping as Next. A
        // single-part own text gets no link.
        Action? another =
            _from == "ours" ? delegate { _ = Load(_passage?.Title); } :
            Parts.Count > 1 ? delegate
            {
                var c = Chosen!;
                SetPart((Math.Min(c.Part, Parts.Count - 1) + 1) % Parts.Count);
                Render();
            } : null;
        if (another != null)
        {
            // While loading, the link shows only a spinner and clicks are ignored.
            var label = Busy ? "⟳  …" : _from == "ours" ? "⟳  " + L.T("Another passage", "दूसरा पैसेज") : "⟳  " + L.T("Next part", "अगला भाग");
            var link = Link(label, () => { if (!Busy) another(); });
            link.Margin = new(0, 8, 0, 0);
            col.Children.Add(link);
        }

        // Falls back to the first keyboard if the saved id is unknown.
        var keyboard = Practice.Keyboards.FirstOrDefault(k => k.Id == _c.Keyboard) ?? Practice.Keyboards[0];
        var source = Source;
        var summary = new StackPanel { Margin = new(0, 16, 0, 0) };
        foreach (var line in new[] {
            L.T(keyboard.En, keyboard.Hi),
            FmtDuration(_c.DurationMin) + " · " + L.T("backspace", "बैकस्पेस") + ": " + BackspaceLabel(_c.Backspace),
            (source != null ? L.T(source.ShortName + " rules", source.ShortName + " के नियम") : L.T("Standard net speed", "स्टैंडर्ड नेट स्पीड")) + " · " + L.T("target " + Js.ToJsString(_c.TargetWpm) + " wpm", "लक्ष्य " + Js.ToJsString(_c.TargetWpm) + " wpm"),
        })
        {
            var row = Ui.Text(line, 14, FontWeights.Bold, "Ink", true);
            row.Margin = new(0, 0, 0, 4);
            summary.Children.Add(row);
        }
        col.Children.Add(summary);

        var start = Ui.Button("▶  " + L.T("Start typing", "टाइपिंग शुरू करें"), "BtnPrimary", delegate { Start(); });
        // The button is enabled only when Start would act.
        start.IsEnabled = p != null && !Busy;
        start.HorizontalAlignment = HorizontalAlignment.Stretch;
        start.Padding = new(16, 14, 16, 16);
        start.FontSize = 16;
        start.Margin = new(0, 16, 0, 0);
        col.Children.Add(start);
        var hint = Ui.Text(L.T("No instructions, no warm-up. Your settings are saved on this computer.", "न निर्देश, न वार्म-अप। आपकी सेटिंग इसी कंप्यूटर में सेव रहती है।"), 12, FontWeights.SemiBold, "Muted", true);
        hint.TextAlignment = TextAlignment.Center;
        hint.Margin = new(0, 12, 0, 0);
        col.Children.Add(hint);
        _startHost.Child = Ui.Card(col, new(20));
        // Stick runs at Loaded priority, after layout has measured the new card, so its height is
        // current.
        Dispatcher.BeginInvoke(new Action(Stick), System.Windows.Threading.DispatcherPriority.Loaded);
    }

    /// <summary>
    /// Step 2 while a draft exists; step 3 when a text is chosen and not adding; otherwise step 1
    /// with the paste box or file picker. The saved texts list shows on steps 1 and 3, with the
    /// current text highlighted only on step 3.
    /// </summary>
    UIElement OwnPanel()
    {
        var stack = new StackPanel { Margin = new(0, 12, 0, 0) };
        var chosen = Chosen;
        var current = chosen != null && _draft == null && !_adding;
        stack.Children.Add(Steps(_draft != null ? 2 : current ? 3 : 1));
        if (_draft != null) stack.Children.Add(CheckText());
        else if (current) stack.Children.Add(Ready(chosen!));
        else if (_from == "paste") stack.Children.Add(PasteBox());
        else stack.Children.Add(PickFile());
        if (_draft == null && _texts.Count > 0)
            stack.Children.Add(MyTexts(current ? chosen!.Id : null));
        return stack;
    }

    /// 1 Add your text, 2 Check it, 3 Type.
    static UIElement Steps(int step)
    {
        var row = new WrapPanel { Margin = new(0, 0, 0, 12) };
        var names = new[] { L.T("Add your text", "टेक्स्ट जोड़ें"), L.T("Check it", "जाँचें"), L.T("Type", "टाइप करें") };
        for (var i = 0; i < 3; i++)
        {
            // step is 1-based; earlier steps get a green tick and the current one is blue.
            var on = i + 1 == step;
            var done = i + 1 < step;
            row.Children.Add(new Border
            {
                Width = 24, Height = 24, CornerRadius = new(12), BorderThickness = new(2),
                BorderBrush = Ui.B(done ? "Green" : on ? "Blue" : "Line"),
                Background = done ? Ui.B("GreenSoft") : on ? Ui.B("BlueSoft") : Brushes.White,
                Child = new TextBlock { Text = done ? "✓" : (i + 1).ToString(), FontSize = 11, FontWeight = FontWeights.Black, Foreground = Ui.B(done ? "GreenDark" : on ? "Blue" : "Muted"), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center },
            });
            var name = Ui.Text(names[i], 12, FontWeights.Black, on ? "InkStrong" : "Muted");
            name.VerticalAlignment = VerticalAlignment.Center;
            name.Margin = new(8, 0, 8, 0);
            row.Children.Add(name);
            if (i < 2)
            {
                var arrow = Ui.Text("›", 14, FontWeights.Black, "LineStrong");
                arrow.Margin = new(0, 0, 8, 0);
                row.Children.Add(arrow);
            }
        }
        return row;
    }

    /// <summary>
    /// A shield icon with a short note, used for the saved-locally lines.
    /// </summary>
    static UIElement Private(string text)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Children = { Ui.Text("🛡", 13, FontWeights.Bold, "GreenDark") } };
        var t = Ui.Text(text, 12, FontWeights.Bold, "Muted");
        t.Margin = new(6, 0, 0, 0);
        row.Children.Add(t);
        row.VerticalAlignment = VerticalAlignment.Center;
        return row;
    }

    /// <summary>
    /// The paste step. The text is mirrored into _paste on every change so it survives rebuilds.
    /// The hint lies over the empty box without taking clicks.
    /// </summary>
    UIElement PasteBox()
    {
        var col = new StackPanel { Children = { Label(L.T("Paste or type your paragraph", "अपना पैराग्राफ़ पेस्ट या टाइप करें")) } };
        var box = new TextBox
        {
            Style = Ui.S("Field"), AcceptsReturn = true, TextWrapping = TextWrapping.Wrap,
            MinHeight = 192, MaxHeight = 400, VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalContentAlignment = VerticalAlignment.Top, FontFamily = Ui.F("Hindi"),
            MaxLength = 120_000, Text = _paste, SpellCheck = { IsEnabled = false },
        };
        var hint = Ui.Text(L.T("Copy from Word, Google Docs, a website or WhatsApp and paste here. English, Hindi (Mangal) and Kruti Dev text all work.", "Word, Google Docs, वेबसाइट या WhatsApp से कॉपी करके यहाँ पेस्ट करें। अंग्रेज़ी, हिंदी (मंगल) और कृतिदेव, तीनों चलेंगे।"), 14, FontWeights.SemiBold, "Muted", true);
        hint.IsHitTestVisible = false;
        hint.Margin = new(14, 12, 14, 0);
        hint.Visibility = _paste.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        var grid = new Grid();
        grid.Children.Add(box);
        grid.Children.Add(hint);
        col.Children.Add(grid);
        var row = new Grid { Margin = new(0, 12, 0, 0) };
        row.ColumnDefinitions.Add(new ColumnDefinition());
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.Children.Add(Private(L.T("Saved only on this computer.", "सिर्फ़ इसी कंप्यूटर में सेव होता है।")));
        var check = Ui.Button(L.T("Check the text", "टेक्स्ट जाँचें") + "  ›", "BtnPrimary", delegate
        {
            // OwnText.Prepare returns the text to check plus the Cut and Kruti flags, which go
            // into the draft for step 2.
            var p = OwnText.Prepare(_paste);
            _draft = new Draft { Title = OwnText.TitleOf(p.Text), Text = p.Text, Cut = p.Cut, Kruti = p.Kruti, How = "paste" };
            _adding = false;
            Render();
        });
        // At least 20 characters after trimming are needed to go on; the same rule is applied
        // again on each change.
        check.IsEnabled = Js.Trim(_paste).Length >= 20;
        Grid.SetColumn(check, 1);
        row.Children.Add(check);
        box.TextChanged += delegate
        {
            _paste = box.Text;
            hint.Visibility = _paste.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            check.IsEnabled = Js.Trim(_paste).Length >= 20;
        };
        col.Children.Add(row);
        return col;
    }

    /// <summary>
    /// Maps file error codes to messages; any other code gets the message for an unreadable file
    /// type.
    /// </summary>
    static string Say(string code) => code switch
    {
        "olddoc" => L.T("This is an old Word file (.doc). Open it in Word and save it as .docx or PDF, or copy and paste the text.", "यह पुरानी Word फ़ाइल (.doc) है। Word में खोलकर .docx या PDF में सेव करें, या टेक्स्ट कॉपी-पेस्ट करें।"),
        "size" => L.T("This file is too big. Limits: PDF 20 MB, photo 12 MB, Word 10 MB.", "फ़ाइल बहुत बड़ी है। सीमा: PDF 20 MB, फ़ोटो 12 MB, Word 10 MB।"),
        "pixels" => L.T("This photo is too large. Take it at a lower size, or crop it to the paragraph.", "यह फ़ोटो बहुत बड़ी है। छोटे साइज़ में लें, या सिर्फ़ पैराग्राफ़ काटकर लें।"),
        "password" => L.T("This PDF has a password. Save a copy without it, or copy and paste the text.", "इस PDF में पासवर्ड है। बिना पासवर्ड की कॉपी सेव करें, या टेक्स्ट कॉपी-पेस्ट करें।"),
        "broken" => L.T("This file seems damaged. Try saving it again, or copy and paste the text.", "फ़ाइल ख़राब लगती है। फिर से सेव करके देखें, या टेक्स्ट कॉपी-पेस्ट करें।"),
        "empty" => L.T("We found no text to type here. If it is a photo, try a sharper, straighter one.", "इसमें टाइप करने लायक टेक्स्ट नहीं मिला। फ़ोटो है तो साफ़ और सीधी फ़ोटो लें।"),
        "timeout" => L.T("Reading took too long, so we stopped. Choose fewer pages, or copy and paste the text.", "पढ़ने में बहुत समय लगा, इसलिए रोक दिया। कम पेज चुनें, या टेक्स्ट कॉपी-पेस्ट करें।"),
        "load" => L.T("The reader couldn't start. Reinstall the app, or copy and paste the text.", "रीडर शुरू नहीं हो पाया। ऐप दोबारा इंस्टॉल करें, या टेक्स्ट कॉपी-पेस्ट करें।"),
        "runtime" => L.T("Reading pictures needs Microsoft's Visual C++ runtime, which this computer doesn't have. Install it (free, from Microsoft), or copy and paste the text.", "तस्वीर से पढ़ने के लिए Microsoft का Visual C++ रनटाइम चाहिए, जो इस कंप्यूटर में नहीं है। इसे इंस्टॉल करें (Microsoft से, मुफ़्त), या टेक्स्ट कॉपी-पेस्ट करें।"),
        _ => L.T("This kind of file can't be read. Choose a PDF, a Word file (.docx), a photo (JPG or PNG) or a text file.", "यह फ़ाइल नहीं पढ़ी जा सकती। PDF, Word (.docx), फ़ोटो (JPG या PNG) या टेक्स्ट फ़ाइल चुनें।"),
    };

    UIElement ErrorNote(string code)
    {
        // Only the runtime error gets an extra link under the message.
        if (code != "runtime") return Note(Say(code), "bad");
        var col = new StackPanel { Children = { Ui.Text(Say(code), 14, FontWeights.Bold, "InkStrong", true) } };
        var link = Link(L.T("Microsoft's download page", "Microsoft का डाउनलोड पेज"), () => Nav.External("https://learn.microsoft.com/cpp/windows/latest-supported-vc-redist"), "Blue");
        link.Margin = new(0, 8, 0, 0);
        col.Children.Add(link);
        return Note(col, "bad");
    }

    /// <summary>
    /// Shows the progress card during a read, the page-range step for an open multi-page file, and
    /// otherwise the drop zone with any error above it.
    /// </summary>
    UIElement PickFile()
    {
        if (_busy != null) return Reading();
        if (_file != null) return Pages();
        var stack = new StackPanel();
        if (_fileError != null) stack.Children.Add(ErrorNote(_fileError));
        var inner = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
        var icon = Ui.Text("📄", 32, FontWeights.Bold, "Blue");
        icon.HorizontalAlignment = HorizontalAlignment.Center;
        inner.Children.Add(icon);
        var label = Ui.Text(L.T("Choose a file from your computer", "अपने कंप्यूटर से फ़ाइल चुनें"), 15, FontWeights.Black, "InkStrong");
        label.HorizontalAlignment = HorizontalAlignment.Center;
        label.Margin = new(0, 8, 0, 0);
        inner.Children.Add(label);
        var kinds = new UniformGrid { Columns = 4, Margin = new(0, 16, 0, 0), MaxWidth = 576 };
        foreach (var (ic, color, name, under) in new[] {
            ("📕", "Red", "PDF", L.T("Text or scanned", "टेक्स्ट या स्कैन")),
            ("📄", "Blue", "Word", ".docx"),
            ("📷", "GreenDark", L.T("Photo", "फ़ोटो"), L.T("Of a book or page", "किताब या पेज की")),
            ("🗒", "Orange", "Google Docs", "File → Download → PDF"),
        })
        {
            var cell = new StackPanel();
            foreach (var (t, s, w, c) in new[] { (ic, 20.0, FontWeights.Bold, color), (name, 14.0, FontWeights.Black, "InkStrong"), (under, 11.0, FontWeights.SemiBold, "Muted") })
            {
                var block = Ui.Text(t, s, w, c, t == under);
                block.HorizontalAlignment = HorizontalAlignment.Center;
                block.TextAlignment = TextAlignment.Center;
                cell.Children.Add(block);
            }
            kinds.Children.Add(new Border { CornerRadius = new(12), BorderThickness = new(2), BorderBrush = Ui.B("Line"), Background = Brushes.White, Padding = new(8, 12, 8, 12), Margin = new(4), Child = cell });
        }
        inner.Children.Add(kinds);
        var button = Ui.Button(L.T("Choose file", "फ़ाइल चुनें"), "BtnPrimary", delegate
        {
            var dialog = new OpenFileDialog { Filter = L.T("PDF, Word, photo or text", "PDF, Word, फ़ोटो या टेक्स्ट") + "|*.pdf;*.docx;*.jpg;*.jpeg;*.png;*.txt|" + L.T("All files", "सभी फ़ाइलें") + "|*.*", Title = L.T("Choose file", "फ़ाइल चुनें") };
            // The dialog is owned by this view's window; cancelling it does nothing.
            if (dialog.ShowDialog(Window.GetWindow(this)) == true) Take(dialog.FileName);
        });
        button.HorizontalAlignment = HorizontalAlignment.Center;
        button.Margin = new(0, 20, 0, 0);
        inner.Children.Add(button);
        var or = Ui.Text(L.T("or drop it here", "या यहाँ छोड़ें"), 12, FontWeights.SemiBold, "Muted");
        or.HorizontalAlignment = HorizontalAlignment.Center;
        or.Margin = new(0, 8, 0, 0);
        inner.Children.Add(or);
        var zone = new Border { CornerRadius = new(16), BorderThickness = new(2), Padding = new(24), AllowDrop = true, Child = inner, BorderBrush = Ui.B("LineStrong"), Background = Ui.B("Surface2") };
        zone.DragOver += delegate (object s, DragEventArgs e)
        {
            // Only file drops are accepted; any drag over the zone highlights it.
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            zone.Background = Ui.B("BlueSoft"); zone.BorderBrush = Ui.B("Blue"); e.Handled = true;
        };
        zone.DragLeave += delegate { zone.Background = Ui.B("Surface2"); zone.BorderBrush = Ui.B("LineStrong"); };
        zone.Drop += delegate (object s, DragEventArgs e)
        {
            // Only the first dropped file is taken.
            if (e.Data.GetData(DataFormats.FileDrop) is string[] { Length: > 0 } files) Take(files[0]);
        };
        stack.Children.Add(zone);
        var note = (FrameworkElement)Private(L.T("Your file is read on this computer. It is never uploaded.", "फ़ाइल इसी कंप्यूटर पर पढ़ी जाती है, कहीं अपलोड नहीं होती।"));
        note.Margin = new(0, 12, 0, 0);
        stack.Children.Add(note);
        return stack;
    }

    /// <summary>
    /// Progress card for opening or reading a file, with a Stop button.
    /// </summary>
    UIElement Reading()
    {
        var p = _busy!;
        // Opening shows a fixed 8%. Otherwise the percent is (Page - 0.4) / Pages × 100: page 2 of
        // 5 gives 1.6 / 5 × 100 = 32.
        var step = p.Step == "open" ? 8 : (int)Js.Round((p.Page - 0.4) / p.Pages * 100);
        var col = new StackPanel();
        var text = p.Step == "open" ? L.T("Opening the file…", "फ़ाइल खोली जा रही है…")
            : p.Step == "read" ? L.T($"Reading page {p.Page} of {p.Pages}…", $"पेज {p.Page} / {p.Pages} पढ़ा जा रहा है…")
            : L.T($"Reading the picture on page {p.Page} of {p.Pages}…", $"पेज {p.Page} / {p.Pages} की तस्वीर से पढ़ा जा रहा है…");
        col.Children.Add(Ui.Text("⏳  " + text, 15, FontWeights.Black, "InkStrong", true));
        if (p.Step == "look") col.Children.Add(M(Ui.Text(L.T("The first time gets the reader ready. Then a page takes a few seconds.", "पहली बार रीडर तैयार होता है। फिर एक पेज में कुछ सेकंड लगते हैं।"), 12, FontWeights.SemiBold, "Muted", true), 4));
        var bar = new Grid { Height = 10, Margin = new(0, 12, 0, 0) };
        // Star widths split the bar between done and left; the done column is at least 1 so the
        // fill never vanishes.
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Math.Max(1, step), GridUnitType.Star) });
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Math.Max(0, 100 - step), GridUnitType.Star) });
        var track = new Border { CornerRadius = new(5), Background = Ui.B("Line") };
        Grid.SetColumnSpan(track, 2);
        bar.Children.Add(track);
        bar.Children.Add(new Border { CornerRadius = new(5), Background = Ui.B("Primary") });
        col.Children.Add(bar);
        // Stop cancels the token and returns at once; the read sees the cancellation and changes
        // nothing more.
        var stop = Ui.Button("✕  " + L.T("Stop", "रोकें"), "BtnSecondary", delegate { _stopRead?.Cancel(); _busy = null; Render(); });
        stop.HorizontalAlignment = HorizontalAlignment.Left;
        stop.Margin = new(0, 16, 0, 0);
        stop.Padding = new(16, 8, 16, 8);
        col.Children.Add(stop);
        return new Border { CornerRadius = new(16), BorderThickness = new(2), BorderBrush = Ui.B("Line"), Background = Ui.B("Surface2"), Padding = new(24), Child = col };
    }
    /// <summary>
    /// Sets only the top margin and returns the element for inline use.
    /// </summary>
    static FrameworkElement M(FrameworkElement e, double top)
    {
        e.Margin = new(0, top, 0, 0);
        return e;
    }

    /// <summary>
    /// Page-range step for an open multi-page file: file name, page count, From and To boxes, and a
    /// read button labelled with the page count.
    /// </summary>
    UIElement Pages()
    {
        var f = _file!;
        var stack = new StackPanel();
        var head = new WrapPanel();
        var pdf = Ui.Text("📕", 16, FontWeights.Bold, "Red");
        pdf.FontFamily = new FontFamily("Segoe UI Emoji, Segoe UI Symbol");
        pdf.Margin = new(0, 0, 8, 0);
        head.Children.Add(pdf);
        head.Children.Add(Ui.Text(f.Name, 15, FontWeights.Black, "InkStrong"));
        var pageCount = Ui.Chip(L.T($"{f.Pages} pages", $"{f.Pages} पेज"), "Muted", null, "Line");
        pageCount.Margin = new(8, 0, 0, 0);
        head.Children.Add(pageCount);
        stack.Children.Add(head);

        var row = new WrapPanel { Margin = new(0, 16, 0, 0) };
        Button? read = null;
        void number(string label, int value, Action<int> set)
        {
            var box = new TextBox { Style = Ui.S("Field"), Width = 96, Text = value.ToString(CultureInfo.InvariantCulture) };
            var col = new StackPanel { Margin = new(0, 0, 12, 0) };
            col.Children.Add(Label(label));
            // Valid numbers update the range and the button label straight away without a rebuild,
            // keeping focus in the box.
            box.TextChanged += delegate { if (int.TryParse(box.Text, out var v)) { set(v); ShowRange(); } };
            // Leaving a box rebuilds, so both boxes show the clamped range.
            box.LostFocus += delegate { Render(); };
            col.Children.Add(box);
            row.Children.Add(col);
        }
        void Widen(int from, int to)
        {
            // From is clamped to the file's pages. To lies between From and the last page, and the
            // range spans at most LimitPages pages: with 50 pages, From 5 and To 40 give To =
            // Min(40, 50, 24) = 24.
            var f0 = Math.Min(Math.Max(1, from), f.Pages);
            _rangeFrom = f0;
            _rangeTo = Math.Min(Math.Min(Math.Max(f0, to), f.Pages), f0 + LimitPages - 1);
        }
        // Raising From past To drags To along: from 1 to 3, typing 10 gives Widen(10, 10).
        number(L.T("From page", "पेज से"), _rangeFrom, v => Widen(v, Math.Max(v, _rangeTo)));
        number(L.T("To page", "पेज तक"), _rangeTo, v => Widen(_rangeFrom, v));
        var note = Ui.Text(L.T($"Up to {LimitPages} pages at once, 10 if they are scans.", $"एक बार में {LimitPages} पेज तक, स्कैन हों तो 10।"), 12, FontWeights.SemiBold, "Muted");
        note.VerticalAlignment = VerticalAlignment.Bottom;
        note.Margin = new(0, 0, 0, 10);
        row.Children.Add(note);
        stack.Children.Add(row);
        if (_fileError != null) stack.Children.Add(M((FrameworkElement)ErrorNote(_fileError), 12));

        var actions = new WrapPanel { Margin = new(0, 16, 0, 0) };
        // The label is filled by ShowRange, declared after the return as a local function.
        read = Ui.Button("", "BtnPrimary", delegate { ReadFile(f, _rangeFrom, _rangeTo); });
        ShowRange();
        actions.Children.Add(read);
        // Another file releases the open file and clears the error, returning to the drop zone.
        var another = Ui.Button(L.T("Another file", "दूसरी फ़ाइल"), "BtnSecondary", delegate { CloseFile(); _fileError = null; Render(); });
        another.Margin = new(8, 0, 0, 0);
        actions.Children.Add(another);
        stack.Children.Add(actions);
        return new Border { CornerRadius = new(16), BorderThickness = new(2), BorderBrush = Ui.B("Line"), Background = Ui.B("Surface2"), Padding = new(20), Child = stack };

        void ShowRange()
        {
            // The range is inclusive: pages 3 to 7 read 5 pages.
            var pages = _rangeTo - _rangeFrom + 1;
            read!.Content = (pages == 1 ? L.T("Read this page", "यह पेज पढ़ें") : L.T($"Read {pages} pages", $"{pages} पेज पढ़ें")) + "  ›";
        }
    }

    /// <summary>
    /// Releases the open file, if any; callers start fresh afterwards.
    /// </summary>
    void CloseFile()
    {
        _file?.Dispose();
        _file = null;
    }

    /// Loads a file as the "file" tab would.
    public void DevTakeFile(string path)
    {
        // Opens the file tab first so the rebuilt panel is the file picker.
        _from = "file";
        Take(path);
    }

    /// <summary>
    /// Opens a picked or dropped file. It cancels any earlier operation, releases any open file,
    /// and shows "opening". Files with several pages stop at the range step with the first three
    /// pages chosen, while one-page files are read straight away. Reader error codes are shown, and
    /// any other failure counts as "broken".
    /// </summary>
    async void Take(string path)
    {
        _stopRead?.Cancel();
        CloseFile();
        _fileError = null;
        var ctl = new CancellationTokenSource();
        _stopRead = ctl;
        _busy = new Gr.ReadProgress("open", 1, 1);
        Render();
        try
        {
            var f = await Gr.OpenedFile.Open(path, ctl.Token);
            // A newer pick or Stop came during opening, so this file is released and nothing is
            // shown.
            if (ctl.IsCancellationRequested) { f.Dispose(); return; }
            if (f.Pages > 1)
            {
                _file = f;
                _rangeFrom = 1;
                _rangeTo = Math.Min(f.Pages, 3);
                // A start-up argument can pin the pages to read.
                if (DevOpen.Arg("--own-pages") is { } pick)
                {
                    // The argument has the form "from-to", for example "3-7", read at once without
                    // the range step.
                    var parts = pick.Split('-');
                    if (parts.Length == 2 && int.TryParse(parts[0], out var a) && int.TryParse(parts[1], out var b))
                    {
                        _rangeFrom = a; _rangeTo = b; _busy = null;
                        ReadFile(f, a, b);
                        return;
                    }
                }
                _busy = null;
                Render();
                return;
            }
            // ReadFile makes its own token source, so this ctl stops being current from here on.
            ReadFile(f, 1, 1);
        }
        catch (OperationCanceledException) { /* a newer pick won */ }
        catch (OwnFileError e) { Fail(ctl, e.Code); }
        catch (Exception) { Fail(ctl, "broken"); }
    }

    /// <summary>
    /// Only the latest, uncancelled operation may show an error; late failures from older ones are
    /// ignored.
    /// </summary>
    void Fail(CancellationTokenSource ctl, string code)
    {
        if (!ReferenceEquals(_stopRead, ctl) || ctl.IsCancellationRequested) return;
        _fileError = code;
        _busy = null;
        Render();
    }

    /// <summary>
    /// Reads a page range with its own token source, replacing _stopRead so that any earlier open
    /// or read no longer counts. A successful read becomes a Draft for step 2.
    /// </summary>
    async void ReadFile(Gr.OpenedFile f, int from, int to)
    {
        var ctl = new CancellationTokenSource();
        _stopRead = ctl;
        _fileError = null;
        _busy = new Gr.ReadProgress("read", 1, to - from + 1);
        Render();
        // Progress<T> posts reports to the context it was created on, here the UI thread. Each
        // report is applied only while this read is still current.
        var progress = new Progress<Gr.ReadProgress>(p =>
        {
            if (ReferenceEquals(_stopRead, ctl) && !ctl.IsCancellationRequested) { _busy = p; Render(); }
        });
        try
        {
            // The keyboard's language is passed to the reader.
            var result = await f.Read(from, to, Practice.LanguageOf(_c.Keyboard), ctl.Token, progress);
            // Cancelled reads stop here; the finally block handles cleanup.
            if (ctl.IsCancellationRequested) return;
            // After a good read the file is no longer needed, so it is detached from the view if
            // still attached and released.
            if (ReferenceEquals(_file, f)) _file = null;
            f.Dispose();
            // Writes a JSON summary of the result, with the pictures reduced to a count.
            if (DevOpen.Arg("--own-dump") is { } dump)
                File.WriteAllText(dump, JsonConvert.SerializeObject(new
                {
                    result.Kind, result.Title, result.Text, result.Dropped, result.Doubtful,
                    result.Looked, result.Pages, result.Skipped, pictures = result.Pictures.Count,
                }, Formatting.Indented));
            // Preparing the text runs off the UI thread, which stays responsive on long texts.
            var prepared = await Task.Run(() => OwnText.Prepare(result.Text));
            _draft = new Draft
            {
                Title = !string.IsNullOrEmpty(result.Title) ? result.Title : OwnText.TitleOf(prepared.Text),
                Text = prepared.Text, Cut = prepared.Cut, Kruti = prepared.Kruti,
                How = result.Kind, Dropped = result.Dropped, Doubtful = result.Doubtful,
                Pictures = result.Pictures, Looked = result.Looked, Skipped = result.Skipped,
            };
            _adding = false;
            _busy = null;
            Render();
        }
        catch (OperationCanceledException) { /* stopped, or a newer pick won */ }
        catch (OwnFileError e) { Fail(ctl, e.Code); }
        catch (Exception) { Fail(ctl, "broken"); }
        finally
        {
            // A cancelled current read must not leave the progress card showing.
            if (ReferenceEquals(_stopRead, ctl) && _busy != null && ctl.IsCancellationRequested) _busy = null;
            // The file is kept while the view still holds it as _file, so after Stop or a failure
            // the range step can read it again.
            if (!ReferenceEquals(_file, f)) f.Dispose();
        }
    }

    // ---- Step 2: check what we read -------------------------------------

    UIElement CheckText()
    {
        // Step 2: the draft's text in an editable box, with notes about conversion, skipped pages
        // and cutting, the page pictures, dropped lines, the word and character count, a keyboard
        // check and Use. Edits change the draft itself, so a re-render keeps them.
        var d = _draft!;
        var col = new StackPanel();
        // Prepared again here to learn the language, which picks the font and the language chip.
        var p = OwnText.Prepare(d.Text);
        var hindi = p.Language == "hindi";
        var top = new StackPanel();
        col.Children.Add(top);
        if (d.Kruti) col.Children.Add(Note(L.T("This was Kruti Dev text. We turned it into Hindi; you can type it on any Hindi keyboard.", "यह कृतिदेव टेक्स्ट था। हमने इसे हिंदी में बदल दिया; आप इसे किसी भी हिंदी कीबोर्ड पर टाइप कर सकते हैं।"), "info"));
        if (d.Skipped > 0) col.Children.Add(Note(L.T($"{d.Skipped} scanned pages were left out (10 at once). Add them as another text.", $"{d.Skipped} स्कैन पेज छोड़े गए (एक बार में 10)। उन्हें अलग टेक्स्ट के रूप में जोड़ें।"), "warn"));
        // The cut note shows if the text was cut when first prepared or is cut now.
        if (d.Cut || p.Cut) col.Children.Add(Note(L.T("Only the first " + Num(OwnText.MaxChars) + " characters are kept.", "सिर्फ़ पहले " + Num(OwnText.MaxChars) + " अक्षर रखे गए हैं।"), "warn"));

        var head = new Grid();
        head.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        head.ColumnDefinitions.Add(new ColumnDefinition());
        head.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        head.Children.Add(Ui.Text("📄", 16, FontWeights.Bold, "Blue"));
        var titleBox = new TextBox
        {
            Text = d.Title, MaxLength = 80,
            BorderThickness = new(0), Background = Brushes.Transparent,
            FontSize = 14, FontWeight = FontWeights.Black, Foreground = Ui.B("InkStrong"),
            Margin = new(8, 0, 8, 0), VerticalContentAlignment = VerticalAlignment.Center,
        };
        if (hindi) titleBox.FontFamily = Ui.F("Hindi");
        // Title edits go straight into the draft without a rebuild.
        titleBox.TextChanged += delegate { d.Title = titleBox.Text; };
        Grid.SetColumn(titleBox, 1);
        head.Children.Add(titleBox);
        var chip = Ui.Chip(hindi ? L.T("Hindi", "हिंदी") : L.T("English", "अंग्रेज़ी"), "Muted", null, "Line");
        chip.Margin = new(0);
        Grid.SetColumn(chip, 2);
        head.Children.Add(chip);
        var box = new Border
        {
            Background = Ui.B("Surface2"), BorderBrush = Ui.B("Line"),
            BorderThickness = new(0, 0, 0, 2), Padding = new(12, 8, 12, 8),
            Child = head,
        };
        var review = new StackPanel();
        review.Children.Add(box);
        var area = new TextBox
        {
            Text = d.Text, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap,
            MinHeight = 288, MaxHeight = 384, BorderThickness = new(0),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            FontFamily = hindi ? Ui.F("Hindi") : Ui.F("Sans"), FontSize = 16, Padding = new(12, 10, 12, 10),
            Foreground = Ui.B("InkStrong"), MaxLength = 120_000, SpellCheck = { IsEnabled = false },
        };
        TextBlock.SetLineHeight(area, 32);
        review.Children.Add(area);

        var count = Ui.Text("", 12, FontWeights.Bold, "Muted", true);
        review.Children.Add(new Border { BorderBrush = Ui.B("Line"), BorderThickness = new(0, 2, 0, 0), Padding = new(12, 6, 12, 6), Child = count });
        var sheet = new Border
        {
            CornerRadius = new(16), BorderThickness = new(2), BorderBrush = Ui.B("Line"),
            Background = Brushes.White, ClipToBounds = true, Child = review,
        };
        // The page picture sits beside the text.
        if (d.Pictures.Count > 0)
        {
            var split = new Grid { Margin = new(0, 0, 0, 12) };
            split.ColumnDefinitions.Add(new ColumnDefinition());
            split.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
            split.ColumnDefinitions.Add(new ColumnDefinition());
            split.Children.Add(PagePicture(d.Pictures));
            Grid.SetColumn(sheet, 2);
            split.Children.Add(sheet);
            col.Children.Add(split);
        }
        else
        {
            sheet.Margin = new(0, 0, 0, 12);
            col.Children.Add(sheet);
        }
        // The dropped-lines list appears only when the reader removed lines.
        if (d.Dropped.Count > 0) col.Children.Add(LeftOut(d, area));
        // The picture note goes into the top panel, so it sits above the other notes.
        if (d.Looked) top.Children.Add(LookedNote(d, area));

        // now holds the latest prepared text that Check and the remove-words link use.
        var now = p;
        var warning = new StackPanel();
        col.Children.Add(warning);
        var row = new Grid();
        row.ColumnDefinitions.Add(new ColumnDefinition());
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // Both choices drop the draft. Editing a stored text (Id set) returns to step 3, and a new
        // text returns to step 1.
        var back = Ui.Button("‹  " + (d.Id != null ? L.T("Cancel", "रद्द करें") : L.T("Start over", "फिर से शुरू करें")), "BtnSecondary", delegate { _draft = null; Render(); });
        back.HorizontalAlignment = HorizontalAlignment.Left;
        row.Children.Add(back);
        var use = Ui.Button("✓  " + L.T("Use this passage", "यह पैसेज लें"), "BtnPrimary", delegate
        {
            // Prepared again on click, because the debounced check may not have run since the last
            // keystroke.
            now = OwnText.Prepare(d.Text);
            var saved = OwnText.Make(d.Title, now.Text, now.Language, Store.Now);
            // Editing keeps the stored id, so OwnText.WithText receives the same id as the text
            // being edited.
            if (d.Id != null) saved.Id = d.Id;
            KeepTexts(OwnText.WithText(_texts, saved));
            // Choosing the saved text moves the panel to step 3, and the paste box is emptied for
            // the next text.
            _chosenId = saved.Id; _gone = false; _draft = null; _paste = "";
            Render();
        });
        Grid.SetColumn(use, 1);
        row.Children.Add(use);
        col.Children.Add(row);

        // Recounts words and code points, enables Use at 20 code points or more, and shows a
        // keyboard picker when the text's language differs from the keyboard's. With a matching
        // keyboard it lists up to 12 characters that keyboard cannot type.
        void Check()
        {
            now = OwnText.Prepare(d.Text);
            var characters = Js.CodePointCount(now.Text);
            count.Text = $"{Num(Words(now.Text))} words · {Num(characters)} characters";
            use.IsEnabled = characters >= 20;
            warning.Children.Clear();
            var matches = Practice.LanguageOf(_c.Keyboard) == now.Language;
            if (!matches) warning.Children.Add(PickKeyboard(now.Language));
            // Untypeable characters are checked only when the keyboard's language matches.
            var missing = matches ? OwnText.Untypeable(now.Text, _c.Keyboard) : new List<(string, int)>();
            if (missing.Count > 0)
            {
                var panel = new StackPanel();
                var missingRow = new WrapPanel();
                missingRow.Children.Add(Ui.Text(L.T("Your keyboard can't type: ", "आपका कीबोर्ड ये नहीं टाइप कर सकता: "), 14, FontWeights.Bold, "InkStrong"));
                foreach (var (c, _) in missing.Take(12))
                    missingRow.Children.Add(new Border { BorderBrush = Ui.B("Line"), BorderThickness = new(2), CornerRadius = new(4), Background = Brushes.White, Padding = new(6, 0, 6, 0), Margin = new(2, 0, 2, 2), Child = new TextBlock { Text = c, FontFamily = Ui.F("Hindi"), FontSize = 14 } });
                panel.Children.Add(missingRow);
                var chars = missing.Select(x => x.Item1).ToList();
                // Removing the words sets the box text, which fires TextChanged and schedules a
                // new check.
                var cut = Link(L.T("Remove the words that have them", "इनवाले शब्द हटाएँ"), () => area.Text = OwnText.WithoutWords(now.Text, chars), "Blue");
                cut.TextDecorations = TextDecorations.Underline;
                cut.Margin = new(0, 8, 0, 0);
                panel.Children.Add(cut);
                warning.Children.Add(Note(panel));
            }
        }
        // Each keystroke restarts the timer, so Check runs once, 250 ms after typing pauses.
        var debounce = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        debounce.Tick += delegate { debounce.Stop(); Check(); };
        area.TextChanged += delegate { d.Text = area.Text; debounce.Stop(); debounce.Start(); };
        // The first check runs at once so the count and warnings show without any edit.
        Check();
        return col;
    }

    /// Asks the candidate to compare text read from a picture with the page;
    /// each doubtful word still in the text selects itself when clicked.
    UIElement LookedNote(Draft d, TextBox area)
    {
        var col = new StackPanel();
        col.Children.Add(Ui.Text(L.T("We read this from a picture. Compare it with the page and fix any wrong word before you start.", "यह तस्वीर से पढ़ा गया है। पेज से मिलाकर देखें और शुरू करने से पहले गलत शब्द ठीक कर लें।"), 14, FontWeights.Bold, "InkStrong", true));
        // Only doubtful words still in the text are listed, at most 40 of them.
        var words = d.Doubtful.Where(w => d.Text.Contains(w)).ToList();
        if (words.Count > 0)
        {
            col.Children.Add(M(Ui.Text(L.T("Check these words (click to find one):", "ये शब्द जाँचें (ढूँढने के लिए क्लिक करें):"), 12, FontWeights.Bold, "InkStrong", true), 8));
            var row = new WrapPanel { Margin = new(0, 6, 0, 0) };
            foreach (var word in words.Take(40))
            {
                var chip = new Button
                {
                    Content = new TextBlock { Text = word, FontFamily = Ui.F("Hindi"), FontSize = 14, FontWeight = FontWeights.Bold, Foreground = Ui.B("InkStrong") },
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Margin = new(0, 0, 6, 6), Template = ChipTemplate(),
                };
                chip.Click += delegate
                {
                    // Finds the first exact (ordinal) match, selects it and scrolls its line into
                    // view; a word already removed from the box does nothing.
                    var at = area.Text.IndexOf(word, StringComparison.Ordinal);
                    if (at < 0) return;
                    area.Focus();
                    area.Select(at, word.Length);
                    var line = area.GetLineIndexFromCharacterIndex(at);
                    if (line >= 0) area.ScrollToLine(line);
                };
                row.Children.Add(chip);
            }
            col.Children.Add(row);
        }
        return Note(col, "info");
    }

    /// <summary>
    /// A rounded pill border around the content, replacing the button's default look.
    /// </summary>
    static ControlTemplate ChipTemplate()
    {
        var t = new ControlTemplate(typeof(Button));
        var fe = new FrameworkElementFactory(typeof(Border));
        fe.SetValue(Border.CornerRadiusProperty, new CornerRadius(999));
        fe.SetValue(Border.BorderThicknessProperty, new Thickness(2));
        fe.SetValue(Border.BorderBrushProperty, Ui.B("Orange"));
        fe.SetValue(Border.BackgroundProperty, Ui.B("YellowSoft"));
        fe.SetValue(Border.PaddingProperty, new Thickness(10, 2, 10, 2));
        fe.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
        t.VisualTree = fe;
        return t;
    }

    /// The scan beside the words: a page switcher when there is more than one,
    /// then the picture, which keeps its ratio and only ever shrinks.
    UIElement PagePicture(List<System.Windows.Media.Imaging.BitmapSource> pictures)
    {
        // page is shared by the closures below; show is called only when there are several
        // pictures, so count, prev and next are set by then.
        var page = 0;
        var header = new DockPanel { Margin = new(12, 6, 12, 6) };
        header.Children.Add(Ui.Text(L.T("Your page", "आपका पेज"), 12, FontWeights.Black, "Muted"));
        var img = new Image { Stretch = System.Windows.Media.Stretch.Uniform, StretchDirection = StretchDirection.DownOnly, Source = pictures[0] };
        RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.HighQuality);
        TextBlock? count = null;
        Button? prev = null, next = null;
        void show()
        {
            img.Source = pictures[page];
            count!.Text = $"{page + 1} / {pictures.Count}";
            prev!.IsEnabled = page > 0;
            // The buttons disable at either end, so page stays inside the list.
            next!.IsEnabled = page < pictures.Count - 1;
        }
        if (pictures.Count > 1)
        {
            var nav = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            count = Ui.Text($"1 / {pictures.Count}", 12, FontWeights.Black, "Muted");
            prev = new Button { Style = Ui.S("BtnGhost"), Content = "‹", Padding = new(8, 0, 8, 0), ToolTip = L.T("Previous page", "पिछला पेज") };
            next = new Button { Style = Ui.S("BtnGhost"), Content = "›", Padding = new(8, 0, 8, 0), ToolTip = L.T("Next page", "अगला पेज") };
            prev.Click += delegate { page--; show(); };
            next.Click += delegate { page++; show(); };
            nav.Children.Add(prev);
            count.VerticalAlignment = VerticalAlignment.Center;
            nav.Children.Add(count);
            nav.Children.Add(next);
            DockPanel.SetDock(nav, Dock.Right);
            // Inserted first so it docks right before the title, which fills the rest of the
            // header.
            header.Children.Insert(0, nav);
            show();
        }
        var top = new Border { BorderBrush = Ui.B("Line"), BorderThickness = new(0, 0, 0, 2), Child = header };
        DockPanel.SetDock(top, Dock.Top);
        var body = new DockPanel();
        body.Children.Add(top);
        body.Children.Add(new ScrollViewer
        {
            MaxHeight = 440, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Padding = new(8),
            Content = new Border { CornerRadius = new(8), Background = Brushes.White, ClipToBounds = true, Child = img },
        });
        return new Border
        {
            CornerRadius = new(16), BorderThickness = new(2), BorderBrush = Ui.B("Line"),
            Background = Ui.B("Surface2"), ClipToBounds = true, Child = body,
        };
    }

    /// <summary>
    /// A collapsible list of up to 30 lines the reader dropped. Put back adds the line to the start
    /// of the text and removes it from the list, then the rebuild shows the draft with that line:
    /// "Page 3" put back before "The text…" gives "Page 3 The text…".
    /// </summary>
    UIElement LeftOut(Draft d, TextBox area)
    {
        var box = new StackPanel { Margin = new(0, 8, 0, 0) };
        var expander = new Expander
        {
            Header = Ui.Text(L.T($"Left out: {d.Dropped.Count} header and footer lines", $"छोड़ी गईं: हेडर-फ़ुटर की {d.Dropped.Count} पंक्तियाँ"), 14, FontWeights.Bold, "Muted"),
            Content = box,
        };
        foreach (var line in d.Dropped.Take(30))
        {
            var row = new Grid { Margin = new(0, 2, 0, 2) };
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var t = Ui.Text(line, 12, FontWeights.SemiBold, "Muted");
            t.FontFamily = Ui.F("Hindi");
            t.TextTrimming = TextTrimming.CharacterEllipsis;
            row.Children.Add(t);
            var putBack = Link(L.T("Put back", "वापस लाएँ"), () => { d.Text = line + " " + d.Text; d.Dropped.Remove(line); Render(); }, "Blue");
            putBack.Margin = new(8, 0, 0, 0);
            Grid.SetColumn(putBack, 1);
            row.Children.Add(putBack);
            box.Children.Add(row);
        }
        return new Border { CornerRadius = new(12), BorderThickness = new(2), BorderBrush = Ui.B("Line"), Padding = new(12, 8, 12, 8), Margin = new(0, 0, 0, 12), Child = expander };
    }

    // ---- Step 3 and the menu --------------------------------------------

    UIElement PickKeyboard(string language)
    {
        var col = new StackPanel();
        col.Children.Add(Ui.Text(language == "hindi" ? L.T("This passage is in Hindi. Choose the keyboard to type it on:", "यह पैसेज हिंदी में है। टाइप करने के लिए कीबोर्ड चुनें:") : L.T("This passage is in English, but a Hindi keyboard is chosen.", "यह पैसेज अंग्रेज़ी में है, पर हिंदी कीबोर्ड चुना हुआ है।"), 14, FontWeights.Bold, "InkStrong", true));
        var grid = new WrapPanel { Margin = new(0, 8, 0, 0) };
        foreach (var k in Practice.Keyboards.Where(k => k.Language == language))
        {
            var kb = k.Id;
            grid.Children.Add(Choice(L.T(k.En, k.Hi), false, delegate { SetConfig(Practice.WithKeyboard(_c, kb, _sources ?? new List<RuleSource>())); }));
        }
        col.Children.Add(grid);
        return Note(col, "warn");
    }

    /// <summary>
    /// Step 3: the chosen text's summary, a part selector when there are several parts, Edit and
    /// Add another, and notes for a wrong keyboard, a text shorter than the exam's passage, and a
    /// failed save.
    /// </summary>
    UIElement Ready(OwnTextItem chosen)
    {
        var col = new StackPanel();
        var hindi = chosen.Language == "hindi";
        var parts = Parts;
        // The stored part is clamped because a re-split can leave fewer parts than before.
        var part = Math.Min(chosen.Part, parts.Count - 1);

        // Green box: your passage is ready.
        var card = new StackPanel();
        card.Children.Add(Ui.Text("✓  " + L.T("Your passage is ready", "आपका पैसेज तैयार है").ToUpperInvariant(), 12, FontWeights.Black, "GreenDark"));
        var title = Ui.Text(chosen.Title, 15, FontWeights.Black, "InkStrong", true);
        title.Margin = new(0, 4, 0, 0);
        if (hindi) title.FontFamily = Ui.F("Hindi");
        card.Children.Add(title);
        card.Children.Add(Ui.Text(Num(Words(chosen.Text)) + " " + L.T("words", "शब्द") + " · " + (hindi ? L.T("Hindi", "हिंदी") : L.T("English", "अंग्रेज़ी")), 12, FontWeights.Bold, "Muted", true));
        if (parts.Count > 1)
        {
            var selector = new WrapPanel { Margin = new(0, 12, 0, 0) };
            // The arrows save the new part and rebuild; they disable at the first and last part.
            var prev = Small(Ui.Button("‹", "BtnSecondary", delegate { SetPart(part - 1); Render(); }));
            prev.IsEnabled = part > 0;
            selector.Children.Add(prev);
            var label = Ui.Text($"Part {part + 1} of {parts.Count}", 14, FontWeights.Black, "InkStrong");
            label.VerticalAlignment = VerticalAlignment.Center;
            label.Margin = new(8, 0, 8, 0);
            selector.Children.Add(label);
            var next = Small(Ui.Button("›", "BtnSecondary", delegate { SetPart(part + 1); Render(); }));
            next.IsEnabled = part < parts.Count - 1;
            selector.Children.Add(next);
            var rule = Rule;
            var limit = rule != null ? rule.ShortName + ": " + Unit(rule.Variant.Passage.Size, rule.Variant.Passage.Unit) : null;
            var size = Ui.Text(L.T(Num(Words(parts[part])) + " words in this part", "इस भाग में " + Num(Words(parts[part])) + " शब्द") + (limit != null ? " · " + limit : ""), 12, FontWeights.SemiBold, "Muted");
            size.VerticalAlignment = VerticalAlignment.Center;
            size.Margin = new(8, 0, 0, 0);
            selector.Children.Add(size);
            card.Children.Add(selector);
        }
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Margin = new(0, 12, 0, 0) };
        // An edit draft carries the stored id, so Use replaces that text instead of adding a new
        // one.
        actions.Children.Add(Small(Ui.Button("✎  " + L.T("Edit", "बदलें"), "BtnSecondary", delegate { _draft = new Draft { Id = chosen.Id, Title = chosen.Title, Text = chosen.Text, How = "edit" }; Render(); })));
        // Add another keeps the chosen text but shows step 1 again.
        var add = Small(Ui.Button("+  " + L.T("Add another", "दूसरा जोड़ें"), "BtnSecondary", delegate { _adding = true; Render(); }));
        add.Margin = new(8, 0, 0, 0);
        actions.Children.Add(add);
        card.Children.Add(actions);
        col.Children.Add(new Border { CornerRadius = new(16), BorderThickness = new(2), BorderBrush = Ui.B("Green"), Background = Ui.B("GreenSoft"), Padding = new(16), Margin = new(0, 0, 0, 12), Child = card });

        // The wrong-keyboard notice.
        if (Practice.LanguageOf(_c.Keyboard) != chosen.Language) col.Children.Add(PickKeyboard(chosen.Language));

        // The text is shorter than the exam's passage.
        var examRule = Rule;
        if (examRule != null)
        {
            // The text is measured in the exam's unit: words, or code points otherwise. An exam
            // passage of 2000 with 1500 code points of text shows the warning.
            var words = PartUnit == "words" ? Words(chosen.Text) : Js.CodePointCount(chosen.Text);
            if (words < PartSize)
            {
                var limitText = examRule.ShortName + ": " + Unit(examRule.Variant.Passage.Size, examRule.Variant.Passage.Unit);
                col.Children.Add(Note(L.T("This text is shorter than the exam's passage (" + limitText + "). You may finish before the time is over, and the exam's rules can count the missing part against you.", "यह टेक्स्ट परीक्षा के पैसेज से छोटा है (" + limitText + ")। समय से पहले ख़त्म हो सकता है, और परीक्षा के नियम बाकी हिस्से को गलती गिन सकते हैं।"), "warn"));
            }
        }

        // Saving the list of texts failed.
        if (_notKept) col.Children.Add(Note(L.T("This computer couldn't save the text (the disk is full or blocked). You can still type it now.", "कंप्यूटर टेक्स्ट सेव नहीं कर पाया (डिस्क भरी है या रोकी गई है)। आप अभी टाइप कर सकते हैं।"), "warn"));
        return col;
    }

    /// <summary>
    /// Lists the saved texts with a Use button and a two-click delete. The first click marks the
    /// row, and Delete removes the text and clears the choice if it was chosen; Keep cancels.
    /// </summary>
    UIElement MyTexts(string? current)
    {
        var col = new StackPanel { Margin = new(0, 12, 0, 0) };
        col.Children.Add(Label(L.T($"My texts (last {10}, on this computer only)", $"मेरे टेक्स्ट (पिछले {10}, सिर्फ़ इस कंप्यूटर में)")));
        var list = new StackPanel();
        for (int i = 0; i < _texts.Count; i++)
        {
            var t = _texts[i];
            var row = new Grid();
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var icon = Ui.Text("📄", 15, FontWeights.Bold, "Blue");
            icon.VerticalAlignment = VerticalAlignment.Center;
            row.Children.Add(icon);
            var body = new StackPanel { Margin = new(8, 0, 8, 0) };
            var name = Ui.Text(t.Title, 14, FontWeights.Bold, "InkStrong");
            name.TextTrimming = TextTrimming.CharacterEllipsis;
            if (t.Language == "hindi") name.FontFamily = Ui.F("Hindi");
            body.Children.Add(name);
            body.Children.Add(Ui.Text(Num(Words(t.Text)) + " " + L.T("words", "शब्द"), 12, FontWeights.SemiBold, "Muted"));
            Grid.SetColumn(body, 1);
            row.Children.Add(body);
            var side = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            if (_sureDelete == t.Id)
            {
                var yes = Small(Ui.Button(L.T("Delete", "हटाएँ"), "BtnSecondary", delegate
                {
                    _sureDelete = null;
                    KeepTexts(_texts.Where(x => x.Id != t.Id).ToList());
                    if (t.Id == _chosenId) _chosenId = null;
                    Render();
                }));
                yes.Foreground = Ui.B("Red");
                side.Children.Add(yes);
                var keep = Small(Ui.Button(L.T("Keep", "रखें"), "BtnSecondary", delegate { _sureDelete = null; Render(); }));
                keep.Margin = new(6, 0, 0, 0);
                side.Children.Add(keep);
            }
            else
            {
                // The current text gets no Use button; using another text leaves the adding step.
                if (t.Id != current) side.Children.Add(Small(Ui.Button(L.T("Use", "लें"), "BtnSecondary", delegate { _adding = false; _chosenId = t.Id; _gone = false; Render(); })));
                var del = Link("🗑", () => { _sureDelete = t.Id; Render(); }, "Muted");
                del.ToolTip = L.T("Delete this text", "यह टेक्स्ट हटाएँ");
                del.Margin = new(10, 0, 4, 0);
                del.VerticalAlignment = VerticalAlignment.Center;
                side.Children.Add(del);
            }
            Grid.SetColumn(side, 2);
            row.Children.Add(side);
            // Every row but the first has a top rule, and the current text is tinted.
            list.Children.Add(new Border { Background = t.Id == current ? Ui.B("BlueSoft") : Brushes.White, BorderBrush = Ui.B("Line"), BorderThickness = new(0, i == 0 ? 0 : 2, 0, 0), Padding = new(12, 8, 12, 8), Child = row });
        }
        col.Children.Add(new Border { CornerRadius = new(16), BorderThickness = new(2), BorderBrush = Ui.B("Line"), ClipToBounds = true, Child = list });
        return col;
    }

    // ---- FAQ ------------------------------------------------------------

    static (string, string)[] Faqs => new[]
    {
        (L.T("Which keyboards can I practise?", "किन कीबोर्ड पर अभ्यास कर सकते हैं?"),
         L.T("English (QWERTY), Hindi Mangal Inscript, Hindi Mangal Remington Gail and Kruti Dev.", "अंग्रेज़ी (QWERTY), हिंदी मंगल इनस्क्रिप्ट, हिंदी मंगल रेमिंगटन गेल और कृतिदेव।")),
        (L.T("Can I practise my own paragraph, PDF or photo?", "क्या अपना पैराग्राफ़, PDF या फ़ोटो से अभ्यास कर सकते हैं?"),
         L.T("Yes. Under Passage, paste your text or upload a PDF, a Word file (.docx) or a photo (JPG, PNG). Scanned pages, Hindi and Kruti Dev work too. From Google Docs, use File, Download, PDF, or copy and paste. You check the text before you start; long texts are split into parts.", "हाँ। पैसेज में टेक्स्ट पेस्ट करें, या PDF, Word फ़ाइल (.docx) या फ़ोटो (JPG, PNG) लें। स्कैन पेज, हिंदी और कृतिदेव भी चलते हैं। Google Docs से File, Download, PDF करें, या कॉपी-पेस्ट। शुरू करने से पहले आप टेक्स्ट जाँच लेते हैं; लंबा टेक्स्ट भागों में बँट जाता है।")),
        (L.T("Is my file uploaded?", "क्या मेरी फ़ाइल अपलोड होती है?"),
         L.T("No. The file is read on this computer, and the text is kept only here (the last 10; you can delete them).", "नहीं। फ़ाइल इसी कंप्यूटर पर पढ़ी जाती है और टेक्स्ट यहीं रहता है (पिछले 10; आप हटा सकते हैं)।")),
        (L.T("What can I change?", "क्या-क्या बदल सकते हैं?"),
         L.T("The time, the input limit, the backspace rule, double space, highlighting, word marks, the screen's look and the target speed. You can also copy any exam's scoring formula.", "समय, इनपुट लिमिट, बैकस्पेस का नियम, डबल स्पेस, हाइलाइट, शब्दों के निशान, स्क्रीन का रूप और लक्ष्य स्पीड। किसी भी परीक्षा का स्कोरिंग फ़ॉर्मूला भी चुन सकते हैं।")),
        (L.T("Is it the same as the real exam?", "क्या यह असली परीक्षा जैसा है?"),
         L.T("Custom practice is yours to set. For an exam's own time, passage length, screen and marking, open that exam's page.", "कस्टम अभ्यास आप खुद तय करते हैं। परीक्षा का अपना समय, पैसेज, स्क्रीन और अंक चाहिए तो उस परीक्षा का पेज खोलें।")),
        (L.T("Is it free?", "क्या यह मुफ़्त है?"),
         L.T("Yes, and you don't need an account.", "हाँ, और अकाउंट की ज़रूरत नहीं।")),
    };

    /// <summary>
    /// Each question card toggles its answer and swaps the plus and minus sign on click.
    /// </summary>
    static UIElement Faq()
    {
        var stack = new StackPanel { Margin = new(0, 24, 0, 0), Width = 768, HorizontalAlignment = HorizontalAlignment.Left };
        stack.Children.Add(Ui.H2(L.T("Questions and answers", "सवाल-जवाब")));
        foreach (var (q, a) in Faqs)
        {
            var body = Ui.Text(a, 14, FontWeights.SemiBold, "Muted", true);
            body.Margin = new(0, 8, 0, 0);
            body.Visibility = Visibility.Collapsed;
            var head = new Grid();
            head.ColumnDefinitions.Add(new ColumnDefinition());
            head.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            head.Children.Add(Ui.Text(q, 15, FontWeights.Black, "InkStrong", true));
            var plus = Ui.Text("+", 18, FontWeights.Black, "Muted");
            Grid.SetColumn(plus, 1);
            head.Children.Add(plus);
            var item = Ui.Card(new StackPanel { Children = { head, body } }, new(16));
            item.Margin = new(0, 12, 0, 0);
            item.Cursor = System.Windows.Input.Cursors.Hand;
            item.MouseLeftButtonUp += delegate
            {
                var open = body.Visibility != Visibility.Visible;
                body.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
                plus.Text = open ? "−" : "+";
            };
            stack.Children.Add(item);
        }
        return stack;
    }

    /// The text being checked before it is kept.
    sealed class Draft
    {
        /// <summary>
        /// Set only when editing a stored text, so saving keeps that id.
        /// </summary>
        public string? Id;
        /// <summary>
        /// How records where the text came from: "paste", "edit" or the reader's result kind.
        /// </summary>
        public string Title = "", Text = "", How = "paste";
        /// <summary>
        /// Cut: the text was shortened. Kruti: it was converted. Looked: it was read from a picture
        /// and needs comparing with the page.
        /// </summary>
        public bool Cut, Kruti, Looked;
        /// <summary>
        /// Scanned pages left out of the read.
        /// </summary>
        public int Skipped;
        /// <summary>
        /// Dropped holds lines the reader removed, which Put back can restore; Doubtful holds words
        /// to check against the page.
        /// </summary>
        public List<string> Dropped = new(), Doubtful = new();
        /// <summary>
        /// Page pictures shown beside the text during the check.
        /// </summary>
        public List<System.Windows.Media.Imaging.BitmapSource> Pictures = new();
    }
}
