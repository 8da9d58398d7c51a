/*
 * Shared building blocks for the game pages: Start and Play-again keyboard handling, chip
 * selectors, a leaderboard card loaded from `Api`, result headers and buttons, the start row, and
 * saving a finished run through `Store`. `StartKeys` listens on the main window only while its
 * page is loaded, and a 100 ms timer tracks the page's phase between key presses. `Board` gives
 * each load a number, so a slow reply that arrives after a newer request is dropped. A chip's look
 * is fixed when it is built, so a changed selection only shows once the chip row is built again
 * from the new value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GT.Core.Games;
using GT.Core.Text;
using GT.Core.Typing;
using static GT.Windows.Services;
using GT.Windows.Views.Learn;
using Brushes = System.Windows.Media.Brushes;
using Cur = System.Windows.Input.Cursors;
using Key = System.Windows.Input.Key;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace GT.Windows.Views.Games;

/// <summary>Shared surfaces for the games so each one stays about its own rules.</summary>
internal static class GameParts
{
    /// <summary>
    /// Period ids sent to `Api.GameBoard`, with English and Hindi labels; the array order is the
    /// order of the period chips from left to right.
    /// </summary>
    private static readonly (string Period, string En, string Hi)[] Periods =
    {
        ("day", "Today", "आज"), ("month", "This month", "इस महीने"), ("all", "All time", "अब तक"),
    };

    /// <summary>
    /// Brush keys for the crowns of ranks 1 to 3, read in `Row` as `Medal[rank - 1]`.
    /// </summary>
    private static readonly string[] Medal = { "YellowDark", "Muted", "Orange" };

    /// <summary>A page's keys that are not a button's own: Space or Enter starts the first round,
    /// then after each round a held Enter again but nothing else, so a key rolled just before
    /// the round ended cannot launch the next. Windows gets its keys that way because it has no
    /// focused button, where the real app relies on plain presses.</summary>
    public static void StartKeys(FrameworkElement page, Func<string> phase, Action play)
    {
        // `since` holds the time of the last phase change and `last` holds the last phase seen;
        // `OnKey` and the timer below both read and update them.
        var since = DateTime.UtcNow;
        string? last = null;
        void OnKey(object? s, KeyEventArgs e)
        {
            // Keys are skipped while an overlay is open, on auto-repeat, and when a button or text
            // box is the source, so those controls keep their own Space and Enter.
            if (MainWindow.Current.OverlayOpen || e.IsRepeat
                || e.OriginalSource is System.Windows.Controls.Primitives.ButtonBase
                or System.Windows.Controls.Primitives.TextBoxBase) return;
            var ph = phase();
            // A phase change is also noticed here, in case a key arrives before the timer has
            // ticked.
            if (ph != last) { last = ph; since = DateTime.UtcNow; }
            // Only the "setup" and "done" phases can start a round; during play every key passes
            // through untouched.
            if (ph != "setup" && ph != "done") return;
            // While Alt is held, WPF reports `Key.System` and puts the real key in `SystemKey`.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            // In "setup", Enter or Space starts at once. In "done", only Enter counts, and only
            // after more than 1000 ms. For example, if the round ends at t, Enter at t+0.6 s does
            // nothing and Enter at t+1.2 s plays.
            var ok = ph == "setup"
                ? key == Key.Return || key == Key.Space
                : key == Key.Return && (DateTime.UtcNow - since).TotalMilliseconds > 1000;
            if (!ok) return;
            // Marking the preview event handled keeps the same press from reaching other handlers
            // after it has started a round.
            e.Handled = true;
            play();
        }
        // The phase is watched between presses too, so the wait counts from when the round ended.
        var watch = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        watch.Tick += (_, _) => { var ph = phase(); if (ph != last) { last = ph; since = DateTime.UtcNow; } };
        // Each `Loaded` resets the clock and phase before subscribing, and `Unloaded` undoes both
        // the subscription and the timer. This keeps a page that is no longer shown from starting
        // rounds.
        page.Loaded += (_, _) => { since = DateTime.UtcNow; last = phase(); MainWindow.Current.PreviewKeyDown += OnKey; watch.Start(); };
        page.Unloaded += (_, _) => { MainWindow.Current.PreviewKeyDown -= OnKey; watch.Stop(); };
    }

    /// <summary>
    /// `on` is captured when the chip is built. Hover only changes the background of chips that are
    /// off, and the thicker bottom border gives the chip its raised look.
    /// </summary>
    private static Border ChipBox(string label, bool on, Action click)
    {
        var box = new Border
        {
            Child = Ui.Text(label, 14, FontWeights.ExtraBold, on ? "Blue" : "Ink").Hi(),
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(2, 2, 2, 4),
            Padding = new Thickness(12, 7, 12, 7),
            BorderBrush = Ui.B(on ? "Blue" : "Line"),
            Background = Ui.B(on ? "BlueSoft" : "Surface"),
            Margin = new Thickness(0, 0, 8, 8),
            Cursor = Cur.Hand,
        };
        box.MouseEnter += (_, _) => { if (!on) box.Background = Ui.B("Surface2"); };
        box.MouseLeave += (_, _) => { if (!on) box.Background = Ui.B("Surface"); };
        // The click fires on mouse-up and passes no value; the caller's closure decides what the
        // click means.
        box.MouseLeftButtonUp += (_, _) => click();
        return box;
    }

    public static WrapPanel Chips<T>(T value, IEnumerable<(T Id, string Label)> options, Action<T> onChange)
    {
        var row = new WrapPanel();
        foreach (var (id, label) in options)
            row.Children.Add(ChipBox(label, EqualityComparer<T>.Default.Equals(id, value), () => onChange(id)));
        return row;
    }

    public static WrapPanel MultiChips(IList<string> value, IEnumerable<(string Id, string Label)> options, Action<List<string>> onChange, string all)
    {
        var row = new WrapPanel();
        // An empty selection means "all": the "all" chip is on only when `value` is empty, and
        // clicking it reports a new empty list.
        row.Children.Add(ChipBox(all, value.Count == 0, () => onChange([])));
        foreach (var o in options)
        {
            var on = value.Contains(o.Id);
            // Each click reports a new list and leaves `value` unchanged. For example, with
            // `value` = ["a"], clicking "a" reports [] and clicking "b" reports ["a", "b"].
            row.Children.Add(ChipBox(o.Label, on, () => onChange(on ? value.Where(v => v != o.Id).ToList() : value.Concat([o.Id]).ToList())));
        }
        return row;
    }

    /// <summary>
    /// The keyboard options come from `Practice.Keyboards`, labelled in the current language
    /// through `L.T`.
    /// </summary>
    public static WrapPanel KeyboardChips(string value, Action<string> onChange)
        => Chips(value, Practice.Keyboards.Select(k => (k.Id, L.T(k.En, k.Hi))), onChange);

    public static TextBlock Label(string text)
        => Ui.Text(text, 14, FontWeights.ExtraBold, "Ink", wrap: true).M(bottom: 8);

    /// <summary>A game's leaderboard for one mode and keyboard, switchable between today,
    /// this month and all time.</summary>
    public static FrameworkElement Board(string game, string mode, string keyboard, string title)
    {
        // Each `Load` takes the next `version`, and after the await it gives up if a newer load
        // has begun. For example, clicking Today (v=2) and then This month (v=3) means a late
        // reply to v=2 is discarded because 2 != 3.
        int version = 0;
        string period = "all";
        var host = new ContentControl();
        async Task Load()
        {
            var v = ++version;
            var body = new StackPanel();
            var bar = new DockPanel { LastChildFill = false };
            var chips = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            foreach (var (id, en, hi) in Periods)
            {
                var on = id == period;
                var chip = new Border
                {
                    CornerRadius = new CornerRadius(999), BorderThickness = new Thickness(2), Padding = new Thickness(12, 4, 12, 4),
                    Margin = new Thickness(4, 0, 0, 0), Cursor = Cur.Hand,
                    BorderBrush = Ui.B(on ? "Blue" : "Line"), Background = Ui.B(on ? "BlueSoft" : "Surface"),
                    Child = Ui.Text(L.T(en, hi), 12, FontWeights.ExtraBold, on ? "Blue" : "Muted").Hi(),
                };
                // Clicking a period stores it and rebuilds the whole card, placeholders included.
                // The returned task is not awaited; the version check sorts out overlapping loads.
                chip.MouseLeftButtonUp += (_, _) => { period = id; Load(); };
                chips.Children.Add(chip);
            }
            DockPanel.SetDock(chips, Dock.Right);
            bar.Children.Add(chips);
            var heading = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            heading.Children.Add(P.Icon("🏆", 16, "YellowDark").M(right: 8));
            heading.Children.Add(Ui.Text(title, 16, FontWeights.Black, "InkStrong").Hi());
            bar.Children.Add(heading);
            body.Children.Add(bar);
            var list = new StackPanel { Margin = new Thickness(0, 12, 0, 0) };
            // Three grey placeholder bars fill the list while the request is pending.
            for (int i = 0; i < 3; i++) list.Children.Add(new Border { Height = 36, CornerRadius = new CornerRadius(12), Background = Ui.B("Surface2"), Margin = new Thickness(0, 0, 0, 8) });
            body.Children.Add(list);
            host.Content = Ui.Card(body, new Thickness(20));
            var b = await Api.GameBoard(game, mode, keyboard, period, Store.ClientId);
            if (v != version) return;
            // A null reply removes the card completely. Because `version` is already above 0, the
            // `Loaded` handler will not try to load it again.
            if (b is null) { host.Content = null; return; }
            list.Children.Clear();
            list.Margin = new Thickness(0, 8, 0, 0);
            // With no scores, only the message is shown, and the method returns before the guest
            // note is added.
            if (b.Top.Count == 0)
            {
                list.Children.Add(Ui.Text(L.T("No scores yet. Be the first on this board!", "अभी कोई स्कोर नहीं। इस बोर्ड पर पहले आप आइए!"), 14, FontWeights.Bold, "Muted", wrap: true).Hi());
                return;
            }
            foreach (var e in b.Top)
                list.Children.Add(Row(game, e.Rank, e.Name, e.Score, e.Accuracy, e.Level, e.Me));
            // The player's own standing is added as an extra row only when it is missing from
            // `Top`. Missing score or accuracy shows as 0, and no level is shown.
            if (b.Mine is not null && !b.Top.Any(e => e.Me))
                list.Children.Add(Row(game, b.Mine.Rank, L.T("You", "आप"), b.Mine.Score ?? 0, b.Mine.Accuracy ?? 0, null, true));
            var guest = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12, FontWeight = FontWeights.Bold, Foreground = Ui.B("Muted"), Margin = new Thickness(0, 12, 0, 0), FontFamily = Ui.F("Hindi") };
            guest.Text = L.T("Guests are ranked without a name.", "गेस्ट बिना नाम के रैंक होते हैं।");
            body.Children.Add(guest);
        }
        // The board loads only on its first `Loaded`; later `Loaded` events keep whatever content
        // is already there.
        host.Loaded += (_, _) => { if (host.Content is null && version == 0) Load(); };
        return host;
    }

    private static FrameworkElement Row(string game, int rank, string name, double score, double accuracy, int? level, bool me)
    {
        var row = new Grid { Margin = new Thickness(0, 0, 0, 2) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(36) });
        row.ColumnDefinitions.Add(new ColumnDefinition());
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // Ranks 1 to 3 get a crown tinted from `Medal`; for example, rank 2 uses "Muted". Any
        // other rank shows as a number.
        var place = rank <= 3
            ? (UIElement)P.Icon("♛", 18, Medal[rank - 1])
            : Ui.Text(rank.ToString(), 14, FontWeights.Black, "Muted").Center();
        row.Children.Add(place);
        var who = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        // A null or empty name shows as a muted "Guest".
        var nameText = Ui.Text(string.IsNullOrEmpty(name) ? L.T("Guest", "गेस्ट") : name, 15, FontWeights.ExtraBold,
            string.IsNullOrEmpty(name) ? "Muted" : "InkStrong");
        nameText.TextTrimming = TextTrimming.CharacterEllipsis;
        who.Children.Add(nameText);
        if (me)
            who.Children.Add(new Border { Background = Ui.B("Blue"), CornerRadius = new CornerRadius(6), Padding = new Thickness(6, 1, 6, 1), Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center,
                Child = Ui.Text(L.T("You", "आप").ToUpperInvariant(), 10, FontWeights.Black, "Surface") });
        Grid.SetColumn(who, 1);
        row.Children.Add(who);
        var stats = new StackPanel();
        var scoreText = Ui.Text(GameScores.ShowScore(game, score), 15, FontWeights.Black, "InkStrong");
        scoreText.HorizontalAlignment = HorizontalAlignment.Right;
        stats.Children.Add(scoreText);
        // The level prefix appears only for a positive level. For example, level 4 gives "Level 4
        // · " followed by the accuracy to one decimal and "%", while a level of null or 0 shows
        // the accuracy alone.
        var detail = Ui.Text((level is > 0 ? $"{L.T("Level", "लेवल")} {level} · " : "") + accuracy.ToFixed(1) + "%", 12, FontWeights.Bold, "Muted");
        detail.HorizontalAlignment = HorizontalAlignment.Right;
        stats.Children.Add(detail);
        Grid.SetColumn(stats, 2);
        row.Children.Add(stats);
        return new Border
        {
            Child = row,
            Padding = new Thickness(8, 10, 8, 10),
            CornerRadius = new CornerRadius(12),
            Background = me ? Ui.B("BlueSoft") : Brushes.Transparent,
            BorderBrush = Ui.B("Line"),
            BorderThickness = new Thickness(0, 0, 0, me ? 0 : 2),
        };
    }

    public static TextBlock RankNote()
        => Ui.Text(L.T("Saved on this computer. Rounds go on the leaderboard once sign-in comes to the app.",
            "इस कंप्यूटर पर सेव हुआ। ऐप में साइन-इन आने पर राउंड लीडरबोर्ड पर जाएंगे।"), 12, FontWeights.Bold, "Muted", wrap: true).Hi().Center().M(top: 8);

    /// <summary>The result's pingu, its title and the line under it.</summary>
    public static FrameworkElement Header(string pose, string title, string line)
    {
        // The pingu sits in an auto-width column and the text in a star column, so a long title
        // wraps instead of pushing the layout wider.
        var g = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition() },
            Children = { Ui.Pingu(pose, 90).M(right: 16) },
        };
        var right = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        right.Children.Add(Ui.Text(title, 30, FontWeights.Black, "InkStrong", wrap: true));
        right.Children.Add(Ui.Text(line, 15, FontWeights.Bold, "Muted", wrap: true).Hi());
        Grid.SetColumn(right, 1);
        g.Children.Add(right);
        return g;
    }

    /// <summary>Every result reads the same at the top: pingu, then the verdict,
    /// then the numbers that the verdict stands on.</summary>
    public static StackPanel ResultTop(string pose, string eyebrow, UIElement big, string line)
    {
        var stack = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
        var icon = Ui.Pingu(pose, 120);
        icon.HorizontalAlignment = HorizontalAlignment.Center;
        stack.Children.Add(icon);
        stack.Children.Add(Ui.Eyebrow(eyebrow).Center().M(top: 8));
        stack.Children.Add(big);
        stack.Children.Add(Ui.Text(line, 15, FontWeights.Bold, "Ink", wrap: true).Hi().Center().M(top: 4));
        return stack;
    }

    public static StackPanel ResultButtons(string again, Action play, string change, Action setup, string hint)
    {
        var stack = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 24, 0, 0) };
        var row = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
        var a = P.Btn("↻  " + again, "BtnPrimary", play);
        a.Padding = new Thickness(32, 12, 32, 12);
        // Neither button can take focus, so a focused button never swallows Enter or Space; those
        // keys reach `StartKeys` instead.
        a.Focusable = false;
        var b = P.Btn(change, "BtnSecondary", setup);
        b.Padding = new Thickness(32, 12, 32, 12);
        b.Margin = new Thickness(8, 0, 0, 0);
        b.Focusable = false;
        row.Children.Add(a);
        row.Children.Add(b);
        stack.Children.Add(row);
        stack.Children.Add(Ui.Text(hint, 12, FontWeights.Bold, "Muted", wrap: true).Hi().Center().M(top: 8));
        return stack;
    }

    /// <summary>A game's start button, anchored at the bottom of its setup: the best on this
    /// board on the left, the button on the right, nothing between. While loading the button
    /// is disabled so it can never start a round that has no board to play on.</summary>
    public static FrameworkElement StartRow(string best, Action play, bool loading = false)
    {
        var row = new DockPanel { LastChildFill = false, Margin = new Thickness(0, 16, 0, 0) };
        // While loading, the label reads "Loading…" and the button is disabled, so `play` cannot
        // run.
        var button = P.Btn("▶  " + (loading ? L.T("Loading…", "लोड हो रहा है…") : L.T("Start", "शुरू करें")), "BtnPrimary", play);
        button.Padding = new Thickness(32, 12, 32, 12);
        button.IsEnabled = !loading;
        button.Focusable = false;
        // The button is docked right and added first, so the best-score note takes the space on
        // the left.
        DockPanel.SetDock(button, Dock.Right);
        row.Children.Add(button);
        var note = Ui.Text(best, 14, FontWeights.Bold, "Muted", wrap: true).Hi();
        note.VerticalAlignment = VerticalAlignment.Center;
        row.Children.Add(note);
        return new Border
        {
            BorderBrush = Ui.B("Line"),
            BorderThickness = new Thickness(0, 2, 0, 0),
            Margin = new Thickness(0, 4, 0, 0),
            Child = row,
        };
    }

    /// <summary>
    /// Builds a run record with `GameScores.MakeRun` and saves it through `Store.AddGameRun`. The
    /// optional counts default to 0 and the track to null.
    /// </summary>
    public static void Keep(string game, string mode, string keyboard, double seconds, int keys, int wrong, int words = 0, double points = 0, int level = 0, string? track = null)
        => Store.AddGameRun(GameScores.MakeRun(game, mode, keyboard, seconds, keys, wrong, words: words, points: points, level: level, track: track));
}
