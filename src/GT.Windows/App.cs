using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GT.Core.Api;
using GT.Core.Models;
using GT.Core.Text;
using GT.Core.Typing;
using GT.Windows.Typing;
using GT.Windows.Views;
using GT.Windows.Views.Learn;

namespace GT.Windows
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // .NET 4.8 sends TLS 1.0 by default, which Cloudflare rejects — every call failed with
            // "connection closed before response" from cold start or the Hindi button.
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
            // The TLS line above runs before base startup, so it is set before any window can make
            // a request. The |= adds TLS 1.2 and keeps any protocol already allowed.
            base.OnStartup(e);
        }
    }

    /// <summary>
    /// Dev hook: open a specific screen without clicking around, and optionally type into it.
    /// Not used in a normal run; drives the app from the command line, to check a screen by hand.
    /// Args: --open "atemj-se-exam-2026/english/test"  --type "a b{bs}c"  [--own-file path]
    /// </summary>
    internal static class DevOpen
    {
        public static string Arg(string name)
        {
            var a = Environment.GetCommandLineArgs();
            var i = Array.IndexOf(a, name);
            // Index 0 is the program path, so a match there is not a flag. A flag given as the
            // last argument has no value and returns null.
            return i > 0 && i + 1 < a.Length ? a[i + 1] : null;
        }

        public static async Task Run(MainWindow w)
        {
            var args = Environment.GetCommandLineArgs();

            // Dev: render the hall self-noise bed to a wav and exit. Offline audio-level QA
            // (runner/ui-drive.sh hall-audio).
            var hallWav = Arg("--hall-wav");
            if (hallWav != null)
            {
                Typing.HallSound.RenderWav(hallWav);
                Application.Current.Shutdown();
                return;
            }

            var at = Array.IndexOf(args, "--open");
            // Without a usable --open value, only --scroll is honoured.
            if (at < 0 || at + 1 >= args.Length) { await ScrollIfAsked(w, args); return; }
            var parts = args[at + 1].Split('/');

            if (parts[0] == "learn")
            {
                await Nav.GoAsync("/" + args[at + 1]);
                // Dev: drive the Home learn flow. Args: --learn-auto <stepMs>[,<wrongEvery>] --learn-stop <n>
                await LearnAuto(w, args);
                await ScrollIfAsked(w, args);
                return;
            }

            // The query is stripped before the lookup, so "about?x=1" matches the "about" page,
            // while the whole "about?x=1" is still passed to Nav.
            if (Nav.Pages.Contains(parts[0].Split('?')[0]))
            {
                await Nav.GoAsync("/" + args[at + 1]);   // a top-level screen, e.g. history/latest or about
                var ask = Array.IndexOf(args, "--ask");
                if (ask > 0 && ask + 1 < args.Length && w.Page.Content is SupportView support)
                    await support.DevAsk(args[ask + 1]);
                if (Arg("--login") == "google" && w.Page.Content is LoginView gl)
                    gl.DevGoogle();                                      // the sign-in moment, for capture
                else if (Arg("--login") is { } pass && w.Page.Content is LoginView lv)
                {
                    var pair = pass.Split('|');                          // "--login email|password"
                    // A password containing '|' splits into more than two parts, and then no login
                    // is attempted.
                    if (pair is { Length: 2 }) lv.DevLogin(pair[0], pair[1]);
                }
                var li = Array.IndexOf(args, "--live-day");
                var liP = Array.IndexOf(args, "--live-practise");
                // A missing --live-day value goes in as null, and a missing or non-numeric
                // --live-practise value goes in as -1.
                if ((li > 0 || liP > 0) && w.Page.Content is LiveView lvw)
                    await lvw.Dev(li > 0 && li + 1 < args.Length ? args[li + 1] : null,
                        liP > 0 && liP + 1 < args.Length && int.TryParse(args[liP + 1], out var lp) ? lp : -1);
                await ScrollIfAsked(w, args);
                return;
            }
            if (parts[0] == "games")
            {
                await Nav.GoAsync("/" + args[at + 1]);   // the hub or a game's page → loads, renders
                await GameAuto(w, args);                 // drives every browse state (--game-auto)
                await ScrollIfAsked(w, args);
                return;
            }

            if (parts[0] == "practice")
            {
                // For example, "practice/test" starts with no variant and "practice/x/test" starts
                // with "x". Plain "practice" or "practice/x" only opens the page.
                bool go = parts[parts.Length - 1] == "test";
                var view = new PracticeView(parts.Length > 1 && parts[1] != "test" ? parts[1] : null);
                w.Show(view);
                if (Array.IndexOf(args, "--type") > 0) TypingScreenView.PauseWhenLeft = false;
                var own = Array.IndexOf(args, "--own-file");
                if (own > 0 && own + 1 < args.Length) view.DevTakeFile(args[own + 1]);
                if (go) await view.StartWhenReady();                 // same wait as clicking Start
                if (go && Array.IndexOf(args, "--type") is var tp && tp > 0 && tp + 1 < args.Length &&
                    w.ExamLayer.Content is TypingScreenView practiceScreen)
                    await TypeInto(practiceScreen, args[tp + 1]);
                await ScrollIfAsked(w, args);
                return;
            }
            if (parts[0] == "history")
            {
                var view = new HistoryView(parts.Length > 1 && parts[1] == "games" ? "games" : null);
                w.Show(view);
                // History is stored newest first, so [0] is the latest attempt.
                if (parts.Length > 1 && parts[1] == "latest" && Store.History().Count > 0)
                    view.OpenAnalysis(Store.History()[0]);   // the analysis view, without clicking
                await ScrollIfAsked(w, args);
                return;
            }

            var exams = await Services.Api.Exams();
            var exam = exams.FirstOrDefault(x => x.Slug == parts[0]);
            // An unknown exam slug shows nothing, and --scroll is not applied.
            if (exam == null) return;

            // "exam" or "exam/variant" opens the exam page. A third segment is needed to reach a
            // passage.
            if (parts.Length < 3) { w.Show(new ExamView(exam)); await ScrollIfAsked(w, args); return; }

            var variant = exam.FindVariant(parts[1]);
            var passage = (await Services.Api.PassagesFor(exam.Slug, variant)).FirstOrDefault();
            if (passage == null) return;

            // The full passage, as the exam serves it: the list omits the text.
            var full = await Services.Api.Passage(passage.Id ?? passage.Slug);
            // "qwerty" is used when the variant lists no keyboards.
            var kb = variant.Keyboards.FirstOrDefault() ?? "qwerty";
            var r = new ExamRunner(exam, variant, kb, full);
            // "intro" shows the instructions and then falls through to the scroll at the end. It
            // does not start the test.
            if (parts[2] == "intro") r.ShowInstructions();

            if (parts[2] == "test")
            {
                // Dev: open the look sheet already on (and with a given mode) for screenshot QA.
                var lk = Array.IndexOf(args, "--look");
                if (lk > 0 && lk + 1 < args.Length)
                {
                    // The look is saved into the variant's stored screen overrides before Start,
                    // so the screen reads it. It stays in settings after this run ends.
                    var s = Store.GetScreen(exam.Slug, variant.Id, r.Ui);
                    s.Look = args[lk + 1];
                    Store.SaveScreen(exam.Slug, variant.Id, s);
                }
                var tp = Array.IndexOf(args, "--type");
                if (tp > 0) TypingScreenView.PauseWhenLeft = false;
                if (args.Contains("--warmup")) r.StartWarmup(); else r.Start();
                if (tp > 0 && tp + 1 < args.Length && w.ExamLayer.Content is TypingScreenView screen)
                    await TypeInto(screen, args[tp + 1]);
                // The test path returns here and never applies --scroll.
                return;
            }
            if (parts[2] == "result")
            {
                // Dev: open this screen already on Analysis, for screenshot verification.
                InsightsView.OpenByDefault = args.Contains("--insights-open");
                var result = new ResultView(r, MadeUp(full, variant), null, kb);
                w.Show(result);
            }
            await ScrollIfAsked(w, args);
        }

        /// <summary>
        /// Dev: drive the Learn flow like a candidate. Phase 1: step through the briefing, then
        /// F and J. Phase 2: what the lesson's own countdown finds on the screen — the guard tip
        /// first, then one key per beat. A fixed script would race that countdown, so this one
        /// watches the screen instead.
        /// </summary>
        private static async Task LearnAuto(MainWindow w, string[] args)
        {
            var at = Array.IndexOf(args, "--learn-auto");
            if (at < 0 || at + 1 >= args.Length) return;
            var spec = args[at + 1].Split(',');                  // "[stepMs][,wrongEvery]"
            // A non-numeric step or wrongEvery throws, and nothing is driven.
            var ms = int.Parse(spec[0]);
            var wrongEvery = spec.Length > 1 ? int.Parse(spec[1]) : 0;
            var stopAt = Array.IndexOf(args, "--learn-stop");
            // Without --learn-stop, the loop runs until the lesson leaves its "type" phase or
            // wants no key.
            var stop = stopAt > 0 && stopAt + 1 < args.Length ? int.Parse(args[stopAt + 1]) : int.MaxValue;
            await Task.Delay(1200);

            if (w.ExamLayer.Content is IntroView intro)
            {
                // Eight forward steps are meant to pass the briefing before F and J are pressed.
                for (var i = 0; i < 8; i++) intro.Go(1);
                await Task.Delay(ms);
                intro.PressCode("KeyF");
                await Task.Delay(ms);
                intro.PressCode("KeyJ");
                return;
            }
            // Keep starting a lesson still on its guard tip until it's really looking for keys.
            for (var guard = 0; guard < 50; guard++)
            {
                if (w.ExamLayer.Content is not LessonView tipped || tipped.Phase != "tip") break;
                tipped.DevStart();
                await Task.Delay(200);
            }
            for (int i = 0; i < stop;)
            {
                if (w.ExamLayer.Content is not LessonView lesson || lesson.Phase != "type") break;
                var want = lesson.WantedKey;
                if (want == null) break;
                // Only presses are counted. With wrongEvery 4, presses 4, 8, 12 and so on are
                // wrong.
                i++;
                lesson.Press(wrongEvery > 0 && i % wrongEvery == 0
                    ? (want == "KeyQ" ? "KeyP" : "KeyQ") : want);
                await Task.Delay(ms);
            }
        }

        /// <summary>
        /// Dev: play a game the way a candidate would — start it, then feed back exactly what
        /// is asked until it ends — so ui-drive captures every browse state in motion: the
        /// faller mid-fall, the burst, a miss.
        /// Args: --game-auto <stepMs>[,<wrongEvery>] --game-stop <n>
        /// </summary>
        private static async Task GameAuto(MainWindow w, string[] args)
        {
            var at = Array.IndexOf(args, "--game-auto");
            if (at < 0 || at + 1 >= args.Length) return;
            var spec = args[at + 1].Split(',');
            var ms = int.Parse(spec[0]);
            var wrongEvery = spec.Length > 1 ? int.Parse(spec[1]) : 0;
            var stopAt = Array.IndexOf(args, "--game-stop");
            var stop = stopAt > 0 && stopAt + 1 < args.Length ? int.Parse(args[stopAt + 1]) : int.MaxValue;
            await Task.Delay(800);                          // let the game page render
            // ARCADE games have their own pump (their board is not GameStageView).
            if (w.Page.Content is Views.Games.BubblesView || w.Page.Content is Views.Games.WordTrisView)
            {
                await ArcadeAuto(w, ms, wrongEvery, stop);
                return;
            }
            // Each game with its own start path.
            if (w.Page.Content is Views.Games.AtoZView atoz) atoz.Play();
            else if (w.Page.Content is Views.Games.VocabRacerView racer) await racer.Play();
            else if (w.Page.Content is Views.Games.TypingRaceView race)
            {
                await race.Play();
                await Task.Delay(6000);            // let the race run
            }
            else return;
            await Task.Delay(600);                          // item 1 settles on screen
            for (int i = 0; i < stop;)
            {
                if (w.ExamLayer.Content is not Views.Games.GameStageView stage || stage.Core.Ended) break;
                var want = stage.WantedKey;
                if (want == null) break;
                i++;
                // The wrong-key test comes first. With wrongEvery 4, presses 4, 8, 12, 16 and 20
                // are wrong, and presses 3, 23, 43 and so on send a stray Space. With wrongEvery
                // 1, every press is wrong and no stray Space is sent.
                if (wrongEvery > 0 && i % wrongEvery == 0) stage.Press(want == "KeyQ" ? "KeyP" : "KeyQ", false);
                else if (wrongEvery > 0 && i % (wrongEvery * 5) == 3) stage.Press("Space", true);
                else stage.Press(want, want == "Space");
                await Task.Delay(ms);
            }
        }
        /// <summary>
        /// The shared arcade pump: play the game, then feed back what is asked until it ends.
        /// </summary>
        private static async Task ArcadeAuto(MainWindow w, int ms, int wrongEvery, int stop)
        {
            if (w.Page.Content is Views.Games.BubblesView bv) bv.Play();
            else if (w.Page.Content is Views.Games.WordTrisView tv) tv.Play();
            // Wait for it to really be running (the button fires through a countdown),
            // and never let one stalled wait end the pump while it is.
            for (int wait = 0; wait < 400; wait++)
            {
                if (w.ExamLayer.Content is Views.Games.ArcadePlay up && up.Running) break;
                await Task.Delay(50);
            }
            for (int i = 0; i < stop;)
            {
                if (w.ExamLayer.Content is not Views.Games.ArcadePlay play || play.IsOver) break;
                await Task.Delay(ms);
                // A skipped turn does not advance i, so --game-stop counts only real presses or
                // taps.
                if (!play.Running) continue;                 // mid-countdown: keep waiting on time
                var want = play.DevWanted();                 // 'q', or "KeyQ" for q's accented form
                if (want == null) continue;                  // all in the air / nothing left on the tiles
                i++;
                // In tap mode on Bubbles, every turn is a tap and wrongEvery has no effect.
                if (play is Views.Games.BubblesPlay bubbles && w.Page.Content is Views.Games.BubblesView &&
                    GT.Core.Games.Arcade.IsTapMode(bubbles.Game.Mode))
                    bubbles.DevTap();
                else
                    play.DevPress(wrongEvery > 0 && i % wrongEvery == 0
                        ? (want == "q" ? "x" : want == "KeyQ" ? "KeyP" : want.StartsWith("Key") ? "KeyQ" : "q")
                        : want);
            }
        }
        private static async Task ScrollIfAsked(MainWindow w, string[] args)
        {
            var sc = Array.IndexOf(args, "--scroll");
            if (sc > 0 && sc + 1 < args.Length)
            {
                // The delay lets the page load its content, so the scroll extent is real.
                await Task.Delay(2500);
                // The tallest scroller in the tree: almost every page has its own inner one
                // inside a full-height wrapper, and a wrapper has nothing to scroll to.
                var sv = TallestScroll(w.ExamLayer.Content as DependencyObject ?? w);
                // When no scroller is found, nothing happens. The offset is parsed with the
                // current culture.
                sv?.ScrollToVerticalOffset(double.Parse(args[sc + 1]));
            }
        }

        /// <summary>The tallest ScrollViewer under <paramref name="root"/>.</summary>
        private static ScrollViewer TallestScroll(DependencyObject root)
        {
            ScrollViewer best = null;
            var todo = new System.Collections.Generic.Stack<DependencyObject>();
            todo.Push(root);
            while (todo.Count > 0)
            {
                var d = todo.Pop();
                // This is a depth-first walk. On equal extents the first scroller found is kept.
                if (d is ScrollViewer sv && (best == null || sv.ExtentHeight > best.ExtentHeight)) best = sv;
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
                    todo.Push(VisualTreeHelper.GetChild(d, i));
            }
            return best;
        }

        private static async Task TypeInto(TypingScreenView screen, string script)
        {
            await Task.Delay(1500);                      // let the screen load and focus the box
            var box = screen.TypingBox;
            var src = PresentationSource.FromVisual(box);
            box.Focus();
            for (int i = 0; i < script.Length; i++)
            {
                // The loop's own i++ plus i += 3 skips the four characters of "{bs}". Backspace
                // goes only as a key event, never as text.
                if (string.CompareOrdinal(script, i, "{bs}", 0, 4) == 0) { Key(box, src, System.Windows.Input.Key.Back); i += 3; await Task.Delay(40); continue; }
                // Anything after "{submit}" is ignored, and the typed text is not written to the
                // temp file.
                if (string.CompareOrdinal(script, i, "{submit}", 0, 8) == 0)
                {
                    await Task.Delay(600);                   // let the confirmation be seen too
                    screen.DevSubmit();                      // through Attempt, not OnPreviewKeyDown
                    return;
                }
                // The real space runs the screen's NATURAL path; one that doesn't type by hand.
                if (script[i] == ' ')
                {
                    var before = box.Text.Length;
                    var natural = Key(box, src, System.Windows.Input.Key.Space);
                    // Text input is used only when no handler took the Space and the box did not
                    // change, so a Space is never added twice.
                    if (!natural && box.Text.Length == before) Text(box, " ");
                }
                else Text(box, script[i].ToString());
                await Task.Delay(40);
            }
            await Task.Delay(600);                           // let PreviewTextInput land
            // The final text overwrites gt-typed.txt in the temp folder, where an outside script
            // can check it.
            System.IO.File.WriteAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "gt-typed.txt"), box.Text);
        }

        /// <summary>True when the screen's own key handling ran (any state it left changed).</summary>
        private static bool Key(TextBox box, PresentationSource src, Key k)
        {
            var e = new KeyEventArgs(Keyboard.PrimaryDevice, src, 0, k) { RoutedEvent = Keyboard.PreviewKeyDownEvent };
            box.RaiseEvent(e);                  // preview runs first (Backspace is refused there)
            // A handled preview stops the KeyDown, just as real input would.
            if (e.Handled) return true;
            box.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, src, 0, k) { RoutedEvent = Keyboard.KeyDownEvent });
            return false;
        }

        private static void Text(TextBox box, string text)
        {
            // Routed through TextCompositionManager so the screen sees real text input.
            TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, box, text));
        }

        /// <summary>A plausible attempt: most of the passage with deliberate typos, fixes, a caps slip.</summary>
        private static RawAttempt MadeUp(Passage p, ExamVariant v)
        {
            var words = Js.SplitWords(p.Text);
            // The first 60% of words are used, for example 60 of 100. Words 5, 42, 79 and so on
            // are lowered with an "x" added, and words 7, 60 and so on are capitalised. The 37
            // rule is checked first.
            var typed = words.Take((int)(words.Count * 0.6)).Select((x, n) =>
                n % 37 == 5 ? x.ToLowerInvariant() + "x" : n % 53 == 7 ? x.ToUpperInvariant() : x);
            return new RawAttempt
            {
                Original = p.Text, Typed = string.Join(" ", typed),
                ElapsedSec = v.DurationSec, Backspaces = 12, KeyPresses = 900, Language = v.Language,
                Pauses = 1, PausedSec = 42,       // a break is not slower typing
                Timeline = Enumerable.Range(1, (int)(v.DurationSec / 5)).Select(n =>
                    (int)(n * 5 * (n * 5 < v.DurationSec / 2 ? 2.9 : 2.3) - (n * 5 >= v.DurationSec / 2 ? v.DurationSec / 2 * -0.6 : 0)))
                    .ToList(),
            };
        }
    }

    /// <summary>
    /// The Hindi/English preview switch.
    /// </summary>
    public static class L
    {
        /// <summary>
        /// Any value other than "hi" gives English.
        /// </summary>
        public static bool Hi => Store.Prefs.Lang == "hi";
        public static string T(string en, string hi) => Hi ? hi : en;
        public static string Code => Hi ? "hi" : "en";
    }
}
