/*
 * Shows the result screen for a typing test, either right after an attempt or when a saved record
 * is reopened. The constructor analyses the raw attempt once and prepares the operations to
 * display, converting legacy KrutiDev text to Unicode. It also decides whether a key heat map
 * applies, and for a fresh attempt it calls SaveOnce before the first Render. Render rebuilds the
 * whole column from the fields _profileIdx and _basis, so the profile pills and the speed-basis
 * checkbox only change a field and re-render. KeyHeatmap is a static builder that draws a keyboard
 * tinted by how often each key was missed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using GT.Core;
using GT.Core.Api;
using GT.Core.Keyboards;
using GT.Core.Models;
using GT.Core.Scoring;
using GT.Core.Text;
using GT.Core.Typing;

namespace GT.Windows.Views
{
    /// <summary>The result screen — headline, tiles, and the post-test learning.</summary>
    public class ResultView : UserControl
    {
        /// <summary>
        /// The context that both constructors end in. Render reads it, and SaveOnce writes
        /// HistoryId back into it.
        /// </summary>
        private readonly ResultContext _c;
        /// <summary>
        /// Computed once in the constructor. Each re-render evaluates the formulas again from this
        /// analysis instead of analysing the attempt again.
        /// </summary>
        private readonly Analysis _a;
        /// <summary>
        /// The operations handed to the comparison view. This is the same list as _a.Ops unless the
        /// attempt was KrutiDev-typed, in which case it holds converted copies. Scoring and the
        /// heat map keep using the unconverted _a.Ops.
        /// </summary>
        private readonly List<DiffOp> _shownOps;
        /// <summary>
        /// Null when no heat map should be drawn; Render checks for null before adding it.
        /// </summary>
        private readonly KeyErrors _heat;
        private readonly StackPanel _col = Ui.Column(1024);
        /// <summary>
        /// Set only by SaveOnce, so it stays null for a resumed record, and Render then skips the
        /// progress banner.
        /// </summary>
        private Progress _progress;
        /// <summary>
        /// Index into v.Profiles chosen by the pills. Render clamps it with Math.Min, so an index
        /// past the end falls back to the last profile.
        /// </summary>
        private int _profileIdx = 0;
        /// <summary>
        /// Starts as the variant's own SpeedBasis. The checkbox then switches it between "taken"
        /// and "duration".
        /// </summary>
        private string _basis;

        /// <summary>Build the screen after an attempt.</summary>
        public ResultView(ExamRunner r, RawAttempt raw, List<RuleChange> rules, string keyboard)
            : this(new ResultContext
            {
                Exam = r.Exam, Variant = r.Variant, PassageTitle = r.Passage.Title,
                PassageId = r.Passage.Id ?? r.Passage.Slug, PassageCredit = r.Passage.Credit,
                Keyboard = keyboard, Raw = raw, Rules = rules ?? new List<RuleChange>(),
                OnRetry = r.Retry, OnNext = async () => await r.NextPassage(),
            })
        { }

        /// <summary>Build from a context, such as a resumed record.</summary>
        public ResultView(ResultContext c)
        {
            _c = c;
            ExamVariant v = c.Variant;
            _basis = v.SpeedBasis;
            // The analyser receives the variant's duration and the KrutiCaseFull flag; ElapsedSec
            // and DurationSec shown later come from this result.
            _a = Analyzer.AnalyzeAttempt(c.Raw, v.DurationSec, Formulas.KrutiCaseFull(v));
            // KrutiDev(legacy)-typed Hindi shows as the real text people recognise.
            _shownOps = _a.KrutiRaw
                ? _a.Ops.Select(o => new DiffOp
                {
                    Kind = o.Kind, Reason = o.Reason,
                    Original = o.Original == null ? null : KrutiDev.ToUnicode(o.Original),
                    Typed = o.Typed == null ? null : KrutiDev.ToUnicode(o.Typed),
                }).ToList()
                : _a.Ops;
            // The InScript key map belongs to InScript, so the heat map speaks
            // only where it can be honest.
            bool scriptLetters = Labels.Devanagari(c.Raw.Language) && c.Keyboard != "mangal-inscript";
            // For example, Hindi on "mangal-inscript" and any non-Devanagari language both get a
            // heat map; Hindi on any other keyboard gets null.
            _heat = scriptLetters ? null : KeyErrors.From(_a.Ops, c.Raw.Language);

            // A resumed record was scored and logged when it was first seen;
            // doing it again would count it twice and save it twice.
            if (!c.ReviewDate.HasValue) SaveOnce();

            // The scroll wrapper is set once here, and Render only refills _col, so re-rendering
            // keeps the same scroll host.
            Content = Ui.Scroll(_col);
            Render();
        }

        /// <summary>
        /// Scores the attempt on the first profile with the variant's own speed basis and English
        /// text, whatever the user later picks. History, progress and the upload therefore share
        /// one set of numbers. Progress is computed before AddHistory, so the new attempt is not
        /// compared with itself.
        /// </summary>
        private void SaveOnce()
        {
            ExamVariant v = _c.Variant;
            FormulaResult baseline = Formulas.Evaluate(_a, v.Profiles[0], v, v.SpeedBasis, "en");
            // Prior attempts count only when both the exam slug and the language match; each is
            // reduced to its net WPM and accuracy.
            List<(double W, double A)> prior = Store.History()
                .Where(h => h.ExamSlug == _c.Exam.Slug && h.Language == _c.Raw.Language)
                .Select(h => (h.NetWpm, h.Accuracy))
                .ToList();
            // The Kind of this comparison drives the celebration, the mascot pose and the banner
            // badge.
            _progress = Progress.Compare(prior, baseline.NetWpm, baseline.Accuracy);

            // Fireworks once, when the screen first appears — not on every
            // re-render triggered by flipping a setting.
            string celebrate =
                _progress.Kind == "record" ? "big"
                : (baseline.Qualified || _progress.Kind == "accuracy") ? "yes"
                : null;
            // "record" gives the big celebration. Qualifying or an "accuracy" result gives the
            // normal one, and anything else gives none.
            if (celebrate != null)
            {
                // Declared as null first so that the lambda can refer to itself and unsubscribe
                // before playing. A later Loaded event therefore does not replay the confetti.
                RoutedEventHandler once = null;
                once = (s, e) => { Loaded -= once; Confetti.Play(celebrate == "big"); };
                Loaded += once;
            }

            // The same id is stored in the history entry, sent as LocalId in the upload, and
            // passed to InsightsView by Render.
            _c.HistoryId = Store.Now.ToString();
            // The date is written as UTC with milliseconds and a trailing Z. Missing pause data
            // counts as zero. PausedSec is rounded here but sent unrounded in the upload.
            // CustomRules is null when there are none, while the upload gets an empty list.
            Store.AddHistory(new HistoryEntry
            {
                Id = _c.HistoryId, Date = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                ExamSlug = _c.Exam.Slug, ExamName = _c.Exam.ShortName, PassageTitle = _c.PassageTitle,
                Language = _c.Raw.Language, NetWpm = baseline.NetWpm, GrossWpm = baseline.GrossWpm,
                Accuracy = baseline.Accuracy, FullMistakes = _a.Full, HalfMistakes = _a.Half,
                Backspaces = _a.Backspaces, ElapsedSec = _a.ElapsedSec,
                Qualified = baseline.Qualified,
                Pauses = _c.Raw.Pauses ?? 0,
                PausedSec = Js.Round(_c.Raw.PausedSec ?? 0),
                CustomRules = _c.Rules.Count > 0 ? _c.Rules.Select(r => r.Code).ToList() : null,
                VariantId = v.Id, Keyboard = _c.Keyboard, PassageId = _c.PassageId,
            }, _c.Raw);

            // The upload carries more than the history entry: keystrokes, whether the variant is a
            // custom setup, sign-in state and the raw attempt.
            Uploader.Send(ResultBody.Build(new ResultBody.Input
            {
                ClientId = Store.ClientId, LocalId = _c.HistoryId,
                ExamSlug = _c.Exam.Slug, ExamName = _c.Exam.ShortName, VariantId = v.Id,
                Keyboard = _c.Keyboard, PassageId = _c.PassageId, PassageTitle = _c.PassageTitle,
                Language = _c.Raw.Language, ElapsedSec = _a.ElapsedSec, GrossWpm = baseline.GrossWpm,
                NetWpm = baseline.NetWpm, Accuracy = baseline.Accuracy, FullMistakes = _a.Full,
                HalfMistakes = _a.Half, Backspaces = _a.Backspaces, Keystrokes = _a.Keystrokes,
                Qualified = baseline.Qualified, Pauses = _c.Raw.Pauses ?? 0,
                PausedSec = _c.Raw.PausedSec ?? 0,
                CustomRules = _c.Rules.Select(r => r.Code).ToList(),
                CustomSetup = v.Custom != null, SignedIn = Account.SignedIn, Raw = _c.Raw,
            }));
        }

        /// <summary>
        /// Formats seconds as two-digit minutes and seconds, both floored; 125.7 gives "02:05".
        /// Minutes are not capped, so 3725 gives "62:05".
        /// </summary>
        private static string FmtTime(double s) =>
            string.Format("{0:00}:{1:00}", Math.Floor(s / 60), Math.Floor(s % 60));

        /// <summary>
        /// Clears and rebuilds every element of the column. It is called from the constructor and
        /// from every pill and checkbox handler.
        /// </summary>
        private void Render()
        {
            _col.Children.Clear();
            // Only a reopened record gets the button that returns to the history list.
            if (_c.ReviewDate.HasValue)
            {
                var back = new Button
                {
                    Content = L.T("← History", "← इतिहास").ToUpperInvariant(),
                    Style = Ui.S("BtnGhost"), Foreground = Ui.B("Blue"),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(0, 0, 0, 16),
                };
                back.Click += (s, e) => MainWindow.Current.Show(new HistoryView(null));
                _col.Children.Add(back);
            }
            ExamVariant v = _c.Variant;
            ScoringProfile profile = v.Profiles[Math.Min(_profileIdx, v.Profiles.Count - 1)];
            // Unlike the baseline in SaveOnce, this result uses the selected profile, the current
            // basis and the interface language, so every tile and verdict below follows the user's
            // choices.
            FormulaResult r = Formulas.Evaluate(_a, profile, v, _basis, L.Hi ? "hi" : "en");

            // Three columns: the mascot at its natural width, the text filling the middle, and the
            // headline number at its natural width.
            var header = new Grid();
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            header.ColumnDefinitions.Add(new ColumnDefinition());
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The pose depends on the qualification and the progress kind; the kind is null for a
            // reopened record.
            Image pingu = Ui.Pingu(Progress.ResultPose(r.Qualified, _progress?.Kind), 110);
            pingu.Margin = new Thickness(0, 0, 20, 0);
            header.Children.Add(pingu);

            var left = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            // The eyebrow joins exam, variant and passage title, and adds the local date and time
            // only for a reopened record.
            left.Children.Add(Ui.Eyebrow(_c.Exam.ShortName + " · " + v.Label + " · " + _c.PassageTitle
                + (_c.ReviewDate.HasValue
                    ? " · " + _c.ReviewDate.Value.ToLocalTime().ToString(
                        L.Hi ? "d MMM yyyy, h:mm tt" : "d MMM yyyy, h:mm tt",
                        CultureInfo.GetCultureInfo(L.Hi ? "hi-IN" : "en-IN"))
                    : "")));
            if (!string.IsNullOrEmpty(_c.PassageCredit))
                left.Children.Add(Ui.Text(L.T("Source", "स्रोत") + ": " + _c.PassageCredit,
                    12, FontWeights.Bold, "Muted"));
            // Disqualification is checked before qualification. Colour only separates qualified
            // from everything else, so both failing verdicts are red.
            TextBlock verdict = Ui.Text(
                    r.Disqualified ? L.T("Disqualified", "अयोग्य")
                    : r.Qualified ? L.T("Qualified", "पास")
                    : L.T("Not qualified", "पास नहीं"),
                    30, FontWeights.Black, r.Qualified ? "PrimaryDark" : "Red");
            verdict.Margin = new Thickness(0, 4, 0, 2);
            left.Children.Add(verdict);
            left.Children.Add(Ui.Text(r.Reason, 14, FontWeights.Bold, "Ink"));
            if (_c.Rules.Count > 0)
            {
                var chip = new Border
                {
                    Background = Ui.B("YellowSoft"), CornerRadius = new CornerRadius(12),
                    Padding = new Thickness(12, 6, 12, 6), Margin = new Thickness(0, 8, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Left,
                };
                chip.Child = Ui.Text(
                    L.T("Custom settings, not the exam's: ", "आपकी अपनी सेटिंग, परीक्षा की नहीं: ")
                    + string.Join(" · ", _c.Rules.Select(x => L.T(x.En, x.Hi))),
                    12, FontWeights.Bold, "Ink");
                left.Children.Add(chip);
            }
            Grid.SetColumn(left, 1);
            header.Children.Add(left);

            var right = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(16, 0, 0, 0) };
            // The headline number follows a fixed order. A disqualified attempt shows typed WPM,
            // which is 0 if absent. A profile with marks shows the marks, and anything else shows
            // net WPM. The label below follows the same order.
            TextBlock hero = Ui.Text(
                r.Disqualified ? Formulas.F2(r.TypedWpm.GetValueOrDefault())
                : r.Marks != null ? Formulas.F2(r.Marks.Value)
                : Formulas.F2(r.NetWpm),
                56, FontWeights.Black, "InkStrong", false);
            hero.HorizontalAlignment = HorizontalAlignment.Center;
            right.Children.Add(hero);
            TextBlock heroLabel = Ui.Eyebrow(
                r.Disqualified ? L.T("Your net speed (WPM)", "आपकी नेट स्पीड (WPM)")
                : r.Marks != null ? L.T("Marks out of " + Formulas.F2(r.Marks.Total), Formulas.F2(r.Marks.Total) + " में से अंक")
                : L.T("Net WPM", "नेट WPM"));
            heroLabel.HorizontalAlignment = HorizontalAlignment.Center;
            right.Children.Add(heroLabel);
            Grid.SetColumn(right, 2);
            header.Children.Add(right);

            // The card's border and fill switch between the primary and red palettes on
            // qualification alone.
            Border outcome = Ui.Card(header, new Thickness(24));
            outcome.BorderBrush = Ui.B(r.Qualified ? "Primary" : "Red");
            outcome.Background = Ui.B(r.Qualified ? "PrimarySoft" : "RedSoft");
            _col.Children.Add(outcome);

            // Progress against earlier attempts, known only when this attempt
            // was just saved.
            if (_progress != null)
            {
                // "record" and "accuracy" count as good and get the trophy. "better" and "slower"
                // get their own charts, and any other kind gets sparkles.
                bool good = _progress.Kind == "record" || _progress.Kind == "accuracy";
                string badge = good ? "🏆" : _progress.Kind == "better" ? "📈"
                    : _progress.Kind == "slower" ? "📉" : "✨";
                _col.Children.Add(new Border
                {
                    BorderThickness = new Thickness(2),
                    CornerRadius = new CornerRadius(16),
                    Padding = new Thickness(16),
                    Margin = new Thickness(0, 20, 0, 0),
                    BorderBrush = good ? Ui.B("Orange") : Ui.B("Line"),
                    Background = good ? Ui.B("YellowSoft") : Ui.B("Surface2"),
                    Child = Ui.Text(badge + "  " + L.T(_progress.Message, _progress.MessageHi ?? _progress.Message),
                        14, FontWeights.ExtraBold, "InkStrong"),
                });
            }

            // Shown only when the formula result is marked as estimated.
            if (r.Estimated)
            {
                var est = new Border
                {
                    BorderBrush = Ui.B("Orange"), BorderThickness = new Thickness(2),
                    Background = Ui.B("YellowSoft"), CornerRadius = new CornerRadius(16),
                    Padding = new Thickness(16), Margin = new Thickness(0, 20, 0, 0),
                };
                est.Child = Ui.Text("⚠ " + L.T(
                    "Estimated result. The official marking rule for this test is not published, "
                    + "so we use the closest known rule. If your real exam result was different, "
                    + "tell us and we will fix it for everyone.",
                    "अनुमानित रिज़ल्ट। इस टेस्ट का आधिकारिक अंक-नियम प्रकाशित नहीं है, इसलिए हम सबसे नज़दीकी नियम लगाते हैं। "
                    + "अगर आपकी असली परीक्षा का रिज़ल्ट अलग आया, तो हमें बताएँ, हम सबके लिए ठीक कर देंगे।"),
                    14, FontWeights.Bold, "InkStrong");
                _col.Children.Add(est);
            }

            // LastChildFill is off, so the checkbox docked to the right keeps its natural width
            // instead of stretching across the row.
            var controls = new DockPanel { Margin = new Thickness(0, 22, 0, 12), LastChildFill = false };
            // Pills appear only when there is more than one profile; otherwise the single
            // profile's name is shown as plain text.
            if (v.Profiles.Count > 1)
            {
                var pills = new WrapPanel();
                for (int i = 0; i < v.Profiles.Count; i++)
                {
                    // Copying the loop variable gives each click handler its own index instead of
                    // the value the loop ends on.
                    int idx = i;
                    var b = new Button
                    {
                        Content = v.Profiles[i].Label,
                        Style = Ui.S(i == _profileIdx ? "BtnBlue" : "BtnSecondary"),
                        Padding = new Thickness(12, 6, 12, 6),
                        Margin = new Thickness(0, 0, 8, 0),
                    };
                    b.Click += (s, e) => { _profileIdx = idx; Render(); };
                    pills.Children.Add(b);
                }
                controls.Children.Add(pills);
            }
            else controls.Children.Add(Ui.Text(profile.Label, 14, FontWeights.ExtraBold, "Muted"));
            // Any basis other than "taken" shows unchecked. IsChecked is set before the handlers
            // are attached, so building the checkbox does not trigger a render.
            var basis = new CheckBox
            {
                IsChecked = _basis == "taken",
                Content = Ui.Text(
                    L.T("Speed based on time taken (" + FmtTime(_a.ElapsedSec) + ") instead of full time ("
                        + FmtTime(_a.DurationSec) + ")",
                        "पूरे समय (" + FmtTime(_a.DurationSec) + ") की जगह लगे समय (" + FmtTime(_a.ElapsedSec) + ") पर स्पीड"),
                    14, FontWeights.Bold, "Ink"),
                VerticalContentAlignment = VerticalAlignment.Center,
            };
            // Each toggle sets the basis and rebuilds the screen, and the rebuild replaces this
            // checkbox with a new one.
            basis.Checked += (s, e) => { _basis = "taken"; Render(); };
            basis.Unchecked += (s, e) => { _basis = "duration"; Render(); };
            DockPanel.SetDock(basis, Dock.Right);
            controls.Children.Add(basis);
            _col.Children.Add(controls);

            // The formula's tiles come first, then time taken and backspaces. A pause tile is
            // added only when at least one pause happened.
            var tiles = new List<ResultTile>(r.Tiles)
            {
                new ResultTile { Label = L.T("Time taken", "लगा समय"), Value = FmtTime(_a.ElapsedSec) },
                new ResultTile { Label = L.T("Backspaces", "बैकस्पेस"), Value = _a.Backspaces.ToString() },
            };
            if ((_c.Raw.Pauses ?? 0) > 0)
                tiles.Add(new ResultTile
                {
                    Label = L.T("Paused", "रोका"),
                    Value = _c.Raw.Pauses + "×",
                    Hint = L.T(FmtTime(_c.Raw.PausedSec ?? 0) + " in total, not counted",
                        "कुल " + FmtTime(_c.Raw.PausedSec ?? 0) + ", गिना नहीं गया"),
                });
            // Four tiles per row; extra tiles wrap onto further rows.
            var grid = new System.Windows.Controls.Primitives.UniformGrid { Columns = 4 };
            foreach (ResultTile t in tiles)
            {
                var body = new StackPanel();
                body.Children.Add(Ui.Text(t.Label.ToUpperInvariant(), 11, FontWeights.Black, "Muted"));
                // Tone "good", "bad" and "warn" map to their colours; any other tone, including
                // none, uses the strong ink colour.
                body.Children.Add(Ui.Text(t.Value, 24, FontWeights.Black,
                    t.Tone == "good" ? "PrimaryDark" : t.Tone == "bad" ? "Red"
                    : t.Tone == "warn" ? "Orange" : "InkStrong"));
                if (!string.IsNullOrEmpty(t.Hint))
                    body.Children.Add(Ui.Text(t.Hint, 12, FontWeights.SemiBold, "Muted"));
                Border card = Ui.Card(body);
                card.Margin = new Thickness(0, 0, 12, 12);
                grid.Children.Add(card);
            }
            _col.Children.Add(grid);

            var calcCol = new StackPanel();
            // Each line of the formula's working is shown inside the blue box.
            foreach (string line in r.Calc)
            {
                TextBlock calcLine = Ui.Text(line, 14, FontWeights.Bold, "InkStrong");
                calcLine.Margin = new Thickness(0, 0, 0, 4);
                calcCol.Children.Add(calcLine);
            }
            var calc = new Border
            {
                BorderBrush = Ui.B("Blue"), BorderThickness = new Thickness(2),
                Background = Ui.B("BlueSoft"), CornerRadius = new CornerRadius(16),
                Padding = new Thickness(16), Margin = new Thickness(0, 8, 0, 0), Child = calcCol,
            };
            _col.Children.Add(calc);
            // The insights get the same result, profile and basis as the tiles, so they change
            // with the pills and checkbox.
            _col.Children.Add(InsightsView.Build(_c, _a, r, profile, _basis, _c.HistoryId));

            var actions = new WrapPanel { Margin = new Thickness(0, 24, 0, 0) };
            // Both buttons call optional callbacks from the context, and the null-conditional call
            // does nothing when a callback is unset.
            Button retry = Ui.Button(
                "↻ " + (_c.ReviewDate.HasValue
                    ? L.T("Retake this passage", "यही पैसेज फिर से दें")
                    : L.T("Retry this passage", "यही पैसेज फिर से दें")),
                "BtnSecondary", (s, e) => _c.OnRetry?.Invoke());
            retry.Margin = new Thickness(0, 0, 12, 0);
            actions.Children.Add(retry);
            actions.Children.Add(Ui.Button(
                _c.ReviewDate.HasValue
                    ? "← " + L.T("Back to history", "इतिहास पर वापस")
                    : L.T("Next passage", "अगला पैसेज") + " ⏭",
                "BtnPrimary", (s, e) => _c.OnNext?.Invoke()));
            // A quiet lifeline, not a third competing button. The link carries
            // which test and score the question is about.
            string about = _c.Exam.ShortName + " · " + v.Label + " · " + Js.ToJsString(r.NetWpm) + " wpm";
            // The exam, variant and net speed are escaped into the support link's query, so
            // separators and spaces survive in the URL.
            var ask = Learn.P.Link("⚑ " + L.T("Score looks wrong? Ask us", "स्कोर गलत लगा? हमसे पूछें"),
                () => Nav.Go("/support?about=" + Uri.EscapeDataString(about)), 14);
            ask.Foreground = Ui.B("Muted");
            ask.VerticalAlignment = VerticalAlignment.Center;
            ask.Margin = new Thickness(24, 0, 0, 0);
            actions.Children.Add(ask);
            _col.Children.Add(actions);

            if (_heat != null) _col.Children.Add(KeyHeatmap(_heat, _c.Raw.Language));

            // Passage leaderboard, scored on the exam's first profile and speed basis.
            if (!string.IsNullOrEmpty(_c.PassageId)
                && _c.Exam.Slug != "practice" && !_c.PassageId.StartsWith("own"))
            {
                // The leaderboard entry uses the same baseline as SaveOnce, so it ignores the
                // user's pill and basis choices. The last argument marks entries from custom
                // setups or custom rules.
                FormulaResult baseline = Formulas.Evaluate(_a, v.Profiles[0], v, v.SpeedBasis, "en");
                _col.Children.Add(Boards.PassageBoard(_c.Exam.Slug, v.Id, _c.PassageId,
                    new Boards.Score
                    {
                        Net = baseline.NetWpm, Gross = baseline.GrossWpm,
                        Accuracy = baseline.Accuracy, Qualified = baseline.Qualified,
                        Full = _a.Full, Half = _a.Half, Backspaces = _a.Backspaces,
                    }, v.Custom != null || _c.Rules.Count > 0));
            }

            // The comparison shows the converted operations, so KrutiDev-typed Hindi reads as
            // Unicode text.
            _col.Children.Add(ComparisonView.Build(_shownOps, Labels.Devanagari(_c.Raw.Language)));
        }

        // ---- Key heat map (InScript) ---------------------------------------

        private static System.Windows.UIElement KeyHeatmap(KeyErrors errors, string language)
        {
            // Maps key codes to label arrays, and the first element is drawn on the key. Codes
            // without an entry fall back to a text label.
            Dictionary<string, string[]> layouts = Layouts.For(language);
            var col = new StackPanel();
            col.Children.Add(Ui.H2(L.T("Keys you missed", "जिन कुंजियों पर गलती हुई")));
            // With no counted errors the panel still shows the keyboard, with an all-clear
            // message.
            col.Children.Add(Ui.Text(errors.Total > 0
                ? L.T("The redder a key, the more often you missed it in this test. Practise these first.",
                    "जो कुंजी जितनी लाल, इस टेस्ट में उस पर उतनी ज़्यादा गलती हुई। पहले इन्हीं का अभ्यास करें।")
                : L.T("No key slips to show. Every typed word matched the passage.",
                    "कोई कुंजी की गलती नहीं। टाइप किया हर शब्द पैसेज से मिला।"),
                14, FontWeights.SemiBold, "Muted"));

            var kb = new StackPanel { Margin = new Thickness(0, 12, 0, 0) };

            // Rows keep the physical keyboard's proportions so players recognise
            // their own keyboard.
            List<List<(string Code, int Width, string Label)>> rows = new List<List<(string, int, string)>>
            {
                // Widths are star units within each row. Character keys take 4 each and the named
                // keys are wider, and the second row takes only 12 codes from its source row. A
                // null label marks a character key and a text label marks a named key.
                Layouts.KeyRows[0].Select(c => (c, 4, (string)null)).Concat(new[] { ("Backspace", 8, "Backspace") }).ToList(),
                new[] { ("Tab", 6, "Tab") }.Concat(Layouts.KeyRows[1].Take(12).Select(c => (c, 4, (string)null))).Concat(new[] { ("Backslash", 6, (string)null) }).ToList(),
                new[] { ("CapsLock", 7, "Caps") }.Concat(Layouts.KeyRows[2].Select(c => (c, 4, (string)null))).Concat(new[] { ("Enter", 9, "Enter") }).ToList(),
                new[] { ("ShiftLeft", 9, "Shift") }.Concat(Layouts.KeyRows[3].Select(c => (c, 4, (string)null))).Concat(new[] { ("ShiftRight", 11, "Shift") }).ToList(),
                new List<(string, int, string)> { ("ControlLeft", 6, "Ctrl"), ("AltLeft", 6, "Alt"), ("Space", 36, "Space"), ("AltRight", 6, "Alt"), ("ControlRight", 6, "Ctrl") },
            };
            // The base colour for tinting; missed keys are blended between this and white.
            var red = (Color)ColorConverter.ConvertFromString("#ff4b4b");
            Color white = Colors.White;
            foreach (List<(string Code, int Width, string Label)> row in rows)
            {
                var rowGrid = new Grid { Margin = new Thickness(0, 0, 0, 5) };
                foreach ((string Code, int Width, string Label) key in row)
                    rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(key.Width, GridUnitType.Star) });
                for (int i = 0; i < row.Count; i++)
                {
                    (string code, _, _) = row[i];
                    // A key with no entry leaves count at 0 and is drawn untinted.
                    errors.ByKey.TryGetValue(code, out int count);
                    var cell = new Border
                    {
                        Height = 44, CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(1, 1, 1, 3),
                        Margin = new Thickness(0, 0, 5, 0),
                        BorderBrush = count > 0 ? Ui.B("Red") : Ui.B("Line"),
                    };
                    // Untinted character keys are white, and named keys take the surface colour.
                    if (count > 0)
                    {
                        // The share of the most-missed count sets the tint. For example, 2 misses
                        // with a maximum of 4 give strength 0.5 and weight 0.575, so each channel
                        // is 0.575 of the red value plus 0.425 of white. Weights run from 0.25 to
                        // 0.9, so even one miss is visible and no key is fully red.
                        double strength = errors.Max <= 0 ? 0 : (double)count / errors.Max;
                        double w = 0.25 + strength * 0.65;
                        cell.Background = new SolidColorBrush(Color.FromRgb(
                            (byte)(red.R * w + white.R * (1 - w)),
                            (byte)(red.G * w + white.G * (1 - w)),
                            (byte)(red.B * w + white.B * (1 - w))));
                    }
                    else
                        cell.Background = row[i].Label == null ? Brushes.White : Ui.B("Surface2");

                    var face = new Grid();
                    // Keys with a layout label show it in the Hindi font, bolder and darker when
                    // missed. Other keys show their text label or their code.
                    if (layouts.TryGetValue(code, out string[] pair))
                    {
                        face.Children.Add(new TextBlock
                        {
                            Text = pair[0], FontFamily = Ui.F("Hindi"), FontSize = 17,
                            FontWeight = count > 0 ? FontWeights.Black : FontWeights.Bold,
                            Foreground = count > 0 ? Ui.B("InkStrong") : Ui.B("Muted"),
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center,
                        });
                        // The negative margin pushes the count badge out over the key's top-right
                        // corner.
                        if (count > 0)
                            face.Children.Add(new Border
                            {
                                Background = Ui.B("Red"), CornerRadius = new CornerRadius(8),
                                Padding = new Thickness(4, 0, 4, 0), HorizontalAlignment = HorizontalAlignment.Right,
                                VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, -6, -4, 0),
                                Child = new TextBlock { Text = count.ToString(), FontSize = 10, FontWeight = FontWeights.Black, Foreground = Brushes.White },
                            });
                    }
                    else
                    {
                        face.Children.Add(new TextBlock
                        {
                            Text = row[i].Label ?? code, FontSize = 12, FontWeight = FontWeights.Bold,
                            Foreground = Ui.B("Muted"), HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center,
                        });
                    }
                    cell.Child = face;
                    Grid.SetColumn(cell, i);
                    rowGrid.Children.Add(cell);
                }
                kb.Children.Add(rowGrid);
            }
            col.Children.Add(new Border
            {
                Child = kb, BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(2),
                CornerRadius = new CornerRadius(16), Background = Ui.B("Surface2"),
                Padding = new Thickness(12, 12, 7, 7), Margin = new Thickness(0, 4, 0, 0),
            });

            // The five keys with the highest counts, most first. The line below is skipped when
            // there are none.
            var worst = errors.ByKey.OrderByDescending(kv => kv.Value).Take(5).ToList();
            if (worst.Count > 0)
            {
                var line = Ui.Text("", 14, FontWeights.Bold, "Ink");
                line.Margin = new Thickness(0, 12, 0, 0);
                line.Inlines.Add(new Run(L.T("Most missed", "सबसे ज़्यादा गलत") + ": "));
                for (int i = 0; i < worst.Count; i++)
                {
                    if (i > 0) line.Inlines.Add(new Run(", "));
                    // Each key is shown by its layout label where one exists, otherwise by its
                    // code, followed by its miss count.
                    line.Inlines.Add(new Run(layouts.TryGetValue(worst[i].Key, out string[] pair) ? pair[0] : worst[i].Key)
                    {
                        FontFamily = Ui.F("Hindi"), FontWeight = FontWeights.Black,
                        Foreground = Ui.B("Red"), FontSize = 16,
                    });
                    line.Inlines.Add(new Run($" ({worst[i].Value}×)"));
                }
                col.Children.Add(line);
            }
            // The whole heat map section is wrapped in a card spaced away from the actions above.
            Border box = Ui.Card(col, new Thickness(24));
            box.Margin = new Thickness(0, 24, 0, 0);
            return box;
        }
    }
}
