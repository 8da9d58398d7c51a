/*
 * Builds the profile page as one scrolling column and rebuilds every section from scratch in
 * Render. The constructor renders once from local history and whatever Account.Me already holds.
 * It then subscribes to Account.Changed and Updater.Changed, and starts Load, which refreshes the
 * account, fetches achievements and sessions, and renders again. Because Render throws away all
 * controls, the fields hold the only state that survives a rebuild: loaded server data, the
 * log-out-everywhere confirmation and the failed sign-out flag. Guests get a reduced page, since
 * every signed-in section is gated on Account.Me being non-null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GT.Core.Api;
using GT.Core.Learn;
using static GT.Windows.Services;
using Newtonsoft.Json.Linq;

namespace GT.Windows.Views
{
    public class ProfileView : UserControl
    {
        /// <summary>
        /// Render clears and refills the children of this panel, while the scroll container built
        /// around it in the constructor stays in place.
        /// </summary>
        readonly StackPanel _col = Ui.Column(1024);
        /// <summary>
        /// Achievements JSON from Api.Achievements. It stays null for guests and until Load
        /// finishes, and while null both the Streak section and the server streak tile are skipped.
        /// </summary>
        JObject? _ach;
        /// <summary>
        /// Null means not yet fetched, and Devices then shows "Loading…". It is replaced with a
        /// fresh list after a session is revoked.
        /// </summary>
        List<SessionInfo>? _sessions;
        /// <summary>
        /// When true, Devices draws a Yes/No confirmation row instead of the "Log out everywhere"
        /// button. Yes and No both reset it before re-rendering.
        /// </summary>
        bool _confirmAll;
        /// <summary>
        /// Set from the result of the last Account.Logout call. It keeps the red "no connection"
        /// note under the sign-out button until a later attempt succeeds.
        /// </summary>
        bool _logoutFailed;

        public ProfileView()
        {
            // Rendering before any await gives the page content straight away; Load later fills in
            // server data.
            Content = Ui.Scroll(_col);
            Render();
            Account.Changed += OnChanged;
            Updater.Changed += OnChanged;
            // Detaching both handlers on Unloaded stops the services from holding this view and
            // calling Render on a page that has left the visual tree.
            Unloaded += (_, _) => { Account.Changed -= OnChanged; Updater.Changed -= OnChanged; };
            Load();
        }

        /// <summary>
        /// BeginInvoke queues Render on this view's dispatcher. Handlers raised from any thread
        /// therefore touch controls on the UI thread, and the rebuild runs after the raising code
        /// has returned.
        /// </summary>
        void OnChanged() => Dispatcher.BeginInvoke(new System.Action(Render));

        /// <summary>
        /// Guests return before any network call. The three awaits run in sequence, and the page is
        /// rebuilt once at the end with both _ach and _sessions set.
        /// </summary>
        async void Load()
        {
            if (!Account.SignedIn) return;
            await Account.Refresh();
            _ach = await Api.Achievements();
            _sessions = await Api.Sessions();
            Render();
        }

        static Border Card(UIElement child) => Ui.Card(child, new Thickness(20));
        static TextBlock H2(string text) => Ui.Text(text, 17, FontWeights.Black, "InkStrong", wrap: true);

        /// <summary>
        /// Draws a circle with the first letter of the name in a single-cell Grid, then lays the
        /// picture over it. For a name of "  ab cd", trimming gives "ab cd" and the letter shown is
        /// "A". A null or all-space name shows "?".
        /// </summary>
        UIElement Photo(Me me, double size)
        {
            var initial = (me.Name ?? "?").Trim();
            var grid = new Grid { Width = size, Height = size };
            grid.Children.Add(new Border
            {
                CornerRadius = new CornerRadius(size / 2),
                Background = Ui.B("BlueSoft"),
                Child = new TextBlock
                {
                    Text = initial.Length > 0 ? initial.Substring(0, 1).ToUpperInvariant() : "?",
                    FontSize = size * 0.42,
                    FontWeight = FontWeights.Black,
                    Foreground = Ui.B("Blue"),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                },
            });
            // The picture: fetched over https only, resized, and the initial
            // above shows through if it can't be loaded.
            if (!string.IsNullOrEmpty(me.Picture) &&
                System.Uri.TryCreate(me.Picture, System.UriKind.Absolute, out var uri) && uri.Scheme == "https")
            {
                try
                {
                    var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = uri;
                    // With size 72 this decodes the image 144 pixels wide, twice the layout size,
                    // rather than at the source's full resolution.
                    bitmap.DecodePixelWidth = (int)(size * 2);
                    // OnLoad makes the bitmap keep its decoded pixels in memory once loading
                    // completes.
                    bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    var photo = new System.Windows.Shapes.Ellipse
                    {
                        Width = size, Height = size,
                        Fill = new System.Windows.Media.ImageBrush(bitmap)
                            { Stretch = System.Windows.Media.Stretch.UniformToFill },
                    };
                    // The ellipse is added after the initial's Border, so it sits on top.
                    // Collapsing it on a failed download uncovers the letter, and the catch below
                    // handles failures thrown while the bitmap is set up.
                    bitmap.DownloadFailed += (_, _) => photo.Visibility = Visibility.Collapsed;
                    grid.Children.Add(photo);
                }
                catch (System.Exception) { /* the initial stays */ }
            }
            return grid;
        }

        /// <summary>
        /// Section order for a signed-in user is header, tiles, streak (only once achievements
        /// loaded), recent tests, leaderboards, devices, app info. A guest gets the guest card,
        /// tiles, recent tests and app info.
        /// </summary>
        void Render()
        {
            _col.Children.Clear();
            var me = Account.Me;
            if (me is not null) _col.Children.Add(Header(me));
            else _col.Children.Add(GuestCard());
            _col.Children.Add(Tiles(me));
            if (me is not null && _ach is not null) _col.Children.Add(Streak());
            _col.Children.Add(Recent());
            if (me is not null)
            {
                _col.Children.Add(Leaderboards(me));
                _col.Children.Add(Devices());
            }
            _col.Children.Add(ThisApp());
        }

        /// <summary>
        /// A three-column row: the photo in an auto column, the greeting and email in the star
        /// column that takes the remaining width, and the sign-out button in the last auto column.
        /// </summary>
        UIElement Header(Me me)
        {
            var row = new Grid { Margin = new Thickness(0, 0, 0, 24) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            row.Children.Add(Photo(me, 72));
            var who = new StackPanel { Margin = new Thickness(16, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            // Greets by the first space-separated word, so "ab cd" greets "ab". A null name
            // becomes "" and Split still returns one element, so indexing [0] cannot throw.
            who.Children.Add(Ui.Text(L.T("Namaste", "नमस्ते") + ", " + (me.Name ?? "").Split(' ')[0], 30, FontWeights.Black, "InkStrong", wrap: true));
            who.Children.Add(Ui.Text(me.Email ?? "", 13, FontWeights.SemiBold, "Muted", wrap: true));
            // A null result means no pass and no chip. Lifetime is tested first and wins over the
            // count. Otherwise 1 gives the singular text and, for example, 5 gives "5 days left".
            var passDays = me.PassDaysLeft(System.DateTime.UtcNow);
            if (passDays is not null)
            {
                var pass = Ui.Chip("★ " + L.T("Premium", "प्रीमियम") + " · "
                    + (me.Lifetime(System.DateTime.UtcNow) ? L.T("Lifetime", "लाइफ़टाइम")
                        : passDays == 1 ? L.T("1 day left", "1 दिन बाकी") : L.T(string.Format("{0} days left", passDays!), string.Format("{0} दिन बाकी", passDays!)))
                    , "YellowDark", "YellowSoft", "Yellow");
                pass.HorizontalAlignment = HorizontalAlignment.Left;
                pass.Margin = new Thickness(0, 6, 0, 0);
                who.Children.Add(pass);
            }
            Grid.SetColumn(who, 1);
            row.Children.Add(who);
            var side = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            side.Children.Add(Ui.Button("↩  " + L.T("Sign out", "साइन आउट"), "BtnSecondary", async (_, _) =>
            {
                // A false result sets _logoutFailed so the note appears after the rebuild, and a
                // success clears it. Render then redraws from whatever Account.Me now holds.
                var ok = await Account.Logout();
                _logoutFailed = !ok;
                Render();
            }));
            if (_logoutFailed)
                side.Children.Add(Ui.Text(L.T("Not signed out: no connection. Try again.", "साइन आउट नहीं हुआ: कनेक्शन नहीं है। फिर कोशिश करें।"),
                    12, FontWeights.Bold, "Red", wrap: true));
            Grid.SetColumn(side, 2);
            row.Children.Add(side);
            return row;
        }

        /// <summary>
        /// The mascot needs no column setting because Grid places children in column 0 by default;
        /// text and button are moved to columns 1 and 2.
        /// </summary>
        UIElement GuestCard()
        {
            var row = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition(),
                    new ColumnDefinition { Width = GridLength.Auto },
                },
                Children = { Ui.Pingu("cozy", 72) },
            };
            var text = new StackPanel { Margin = new Thickness(16, 0, 16, 0), VerticalAlignment = VerticalAlignment.Center };
            text.Children.Add(Ui.Text(L.T("Your progress", "आपकी प्रगति"), 24, FontWeights.Black, "InkStrong", wrap: true));
            text.Children.Add(Ui.Text(L.T("Saved on this computer only. Sign in to keep it on every device.",
                "सिर्फ़ इस कंप्यूटर में सेव है। हर डिवाइस पर रखने के लिए साइन इन करें।"),
                14, FontWeights.SemiBold, "Muted", wrap: true));
            Grid.SetColumn(text, 1);
            row.Children.Add(text);
            // The login route carries next=/profile in its query string.
            var signIn = Ui.Button(L.T("Sign in", "साइन इन"), "BtnPrimary", (_, _) => Nav.Go("/login?next=/profile"));
            signIn.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(signIn, 2);
            row.Children.Add(signIn);
            var card = Card(row);
            card.Margin = new Thickness(0, 0, 0, 24);
            return card;
        }

        /// <summary>
        /// Every figure except the streak comes from local Store history, so guests see real
        /// numbers too. The count checks keep Max and Average from throwing on an empty history,
        /// and all tiles then show 0.
        /// </summary>
        UIElement Tiles(Me? me)
        {
            var history = Store.History();
            double best = history.Count > 0 ? history.Max(x => x.NetWpm) : 0;
            // The average covers only the ten newest entries by Date, so with four tests it
            // averages those four.
            var recent = history.OrderByDescending(x => x.Date).Take(10).ToList();
            double avg = recent.Count > 0 ? recent.Average(x => x.NetWpm) : 0;
            // Percentage of all tests marked Qualified. With 4 tests of which 2 qualified this is
            // 100.0 * 2 / 4 = 50, shown as "50%".
            double qual = history.Count > 0 ? 100.0 * history.Count(x => x.Qualified) / history.Count : 0;
            var p = Store.Learn;
            // A signed-in user with loaded achievements gets the server streak, with a missing key
            // read as 0. Everyone else gets the streak computed from local lesson days.
            int days = me is not null && _ach is not null ? (int)(_ach["streak"] ?? 0) : Progress.Streak(p.Days);
            var items = new[]
            {
                ("🏆", L.T("Best net speed", "सबसे अच्छी नेट स्पीड"), $"{best:0.0} wpm"),
                ("⏱", L.T("Average (last 10)", "औसत (पिछले 10)"), $"{avg:0.0} wpm"),
                ("🎯", L.T("Qualified rate", "पास होने की दर"), $"{System.Math.Round(qual)}%"),
                ("📝", L.T("Tests taken", "दिए गए टेस्ट"), history.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                ("🔥", L.T("Day streak", "लगातार दिन"), days.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                ("⚡", L.T("Lesson XP", "लेसन XP"), System.Math.Round(Progress.TotalXp(p.Days)).ToString(System.Globalization.CultureInfo.InvariantCulture)),
            };
            // Three columns turn the six tiles into two rows of three. Each tile's right and
            // bottom margin of 12 makes the gaps.
            var grid = new UniformGrid { Columns = 3, Margin = new Thickness(0, 0, 0, 24) };
            foreach (var (icon, label, value) in items)
            {
                var tile = Card(new StackPanel
                {
                    Children =
                    {
                        Ui.Text(icon, 20, FontWeights.Bold, "Ink"),
                        Ui.Text(value, 24, FontWeights.Black, "InkStrong"),
                        Ui.Text(label, 12, FontWeights.Bold, "Muted", wrap: true),
                    },
                });
                tile.Margin = new Thickness(0, 0, 12, 12);
                grid.Children.Add(tile);
            }
            return grid;
        }

        /// <summary>
        /// Render calls this only when _ach is non-null, which is what the null-forgiving reads
        /// rely on. Each missing key shows 0 through the ?? 0 fallback.
        /// </summary>
        UIElement Streak()
        {
            var s = new StackPanel();
            s.Children.Add(H2("🔥 " + L.T("Your typing streak", "आपकी टाइपिंग स्ट्रीक")));
            var panel = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
            foreach (var (label, key) in new[]
            {
                (L.T("Current", "अभी"), "streak"),
                (L.T("Longest", "सबसे लंबी"), "longest"),
                (L.T("Days with a test", "टेस्ट वाले दिन"), "activeDays"),
                (L.T("Exams tried", "आज़माई परीक्षाएँ"), "examsTried"),
            })
            {
                var col = new StackPanel { Margin = new Thickness(0, 0, 32, 0) };
                col.Children.Add(Ui.Text(((int)(_ach![key] ?? 0)).ToString(System.Globalization.CultureInfo.InvariantCulture),
                    22, FontWeights.Black, "InkStrong"));
                col.Children.Add(Ui.Text(label, 12, FontWeights.Bold, "Muted"));
                panel.Children.Add(col);
            }
            s.Children.Add(panel);
            // The reminder needs typedToday to be present and explicitly false, because a missing
            // key yields null and does not equal false, and a current streak above zero.
            if (_ach!["typedToday"]?.Value<bool>() == false && (int)(_ach["streak"] ?? 0) > 0)
                s.Children.Add(M(Ui.Text(L.T("Type a test today to keep your streak.", "स्ट्रीक बनाए रखने के लिए आज एक टेस्ट दें।"), 13, FontWeights.Bold, "Orange", wrap: true), 8));
            var card = Card(s);
            card.Margin = new Thickness(0, 0, 0, 24);
            return card;
        }

        /// <summary>
        /// Overwrites the element's whole margin with a top-only one and returns the same element,
        /// so it can wrap a control inline inside Children.Add.
        /// </summary>
        static FrameworkElement M(FrameworkElement e, double top) { e.Margin = new Thickness(0, top, 0, 0); return e; }

        /// <summary>
        /// Entries are sorted newest first once and then used both for the count in "See all" and
        /// for the five rows shown.
        /// </summary>
        UIElement Recent()
        {
            var history = Store.History().OrderByDescending(x => x.Date).ToList();
            var section = new StackPanel { Margin = new Thickness(0, 0, 0, 24) };
            // With no history the section becomes a single card with a button to the exams page
            // and returns early, so no header or list is built.
            if (history.Count == 0)
            {
                var empty = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
                var nap = Ui.Pingu("nap", 110);
                nap.HorizontalAlignment = HorizontalAlignment.Center;
                empty.Children.Add(nap);
                empty.Children.Add(M(Ui.Text(L.T("No tests yet. Your results will show up here.", "अभी कोई टेस्ट नहीं। आपके रिज़ल्ट यहाँ दिखेंगे।"),
                    15, FontWeights.Bold, "Muted", wrap: true), 12));
                var go = Ui.Button(L.T("Take your first test", "पहला टेस्ट दें"), "BtnPrimary", (_, _) => Nav.Go("/exams"));
                go.HorizontalAlignment = HorizontalAlignment.Center;
                go.Margin = new Thickness(0, 16, 0, 0);
                empty.Children.Add(go);
                section.Children.Add(Card(empty));
                return section;
            }
            var head = new DockPanel();
            var seeAll = Ui.Text(L.T(string.Format("See all {0} →", history.Count), string.Format("सभी {0} देखें →", history.Count)), 14, FontWeights.Bold, "Blue");
            seeAll.Cursor = System.Windows.Input.Cursors.Hand;
            seeAll.MouseLeftButtonUp += (_, _) => Nav.Go("/history");
            // The link is added before the title because a DockPanel's last child fills the
            // remaining space, which leaves the title on the left and the link on the right.
            DockPanel.SetDock(seeAll, Dock.Right);
            head.Children.Add(seeAll);
            head.Children.Add(Ui.Text(L.T("Recent tests", "हाल के टेस्ट"), 20, FontWeights.Black, "InkStrong"));
            section.Children.Add(head);
            var list = new StackPanel { Margin = new Thickness(0, 10, 0, 0) };
            foreach (var e in history.Take(5))
            {
                var row = new Grid { Margin = new Thickness(0, 0, 0, 8) };
                row.ColumnDefinitions.Add(new ColumnDefinition());
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                var left = new StackPanel();
                left.Children.Add(Ui.Text($"{e.ExamName} · {e.PassageTitle}", 14, FontWeights.Bold, "InkStrong", wrap: true));
                // The parse result is not checked, so a failed parse leaves d at
                // default(DateTime). ToLocalTime then shifts the parsed value into the machine's
                // time zone, and the format always uses en-IN.
                System.DateTime.TryParse(e.Date, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AdjustToUniversal, out var d);
                left.Children.Add(Ui.Text(d.ToLocalTime().ToString("d MMM yyyy, h:mm tt", System.Globalization.CultureInfo.GetCultureInfo("en-IN")),
                    12, FontWeights.SemiBold, "Muted", wrap: true));
                row.Children.Add(left);
                // "0.##" and "0.#" trim trailing zeros. NetWpm 42.456 with Accuracy 97.04 shows
                // "42.46 wpm · 97%", and a qualified test adds a tick and switches the colour.
                var stats = Ui.Text($"{e.NetWpm:0.##} wpm · {e.Accuracy:0.#}%" + (e.Qualified ? "  ✓" : ""),
                    14, FontWeights.Black, e.Qualified ? "GreenDark" : "Ink");
                stats.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetColumn(stats, 1);
                row.Children.Add(stats);
                list.Children.Add(Card(row));
            }
            section.Children.Add(list);
            return section;
        }

        UIElement Leaderboards(Me me)
        {
            var col = new StackPanel();
            col.Children.Add(H2("🏆 " + L.T("Leaderboards", "लीडरबोर्ड")));
            // RemoveEmptyEntries drops the empty pieces that repeated or edge spaces would
            // produce, so every part has at least one character for the [0] index below.
            var parts = (me.Name ?? "").Trim().Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            // Shows the first word plus the last word's initial. "ab cd ef" becomes "ab E.", a
            // single word "ab" stays "ab", and an empty name gives "".
            var shown = parts.Length > 1 ? $"{parts[0]} {char.ToUpperInvariant(parts[parts.Length - 1][0])}." : parts.FirstOrDefault() ?? "";
            var box = new CheckBox
            {
                IsChecked = !me.BoardsHidden,
                Margin = new Thickness(0, 12, 0, 0),
                VerticalContentAlignment = VerticalAlignment.Top,
            };
            var content = new StackPanel { Margin = new Thickness(6, -2, 0, 0) };
            content.Children.Add(Ui.Text(L.T("Show my name on leaderboards as “" + shown + "”", "लीडरबोर्ड पर मेरा नाम “" + shown + "” दिखाएँ"),
                15, FontWeights.Bold, "InkStrong", wrap: true));
            content.Children.Add(Ui.Text(L.T("Off: your tests still count, but you show as “Guest”. Your email and typed text are never shown.",
                "बंद करने पर आपके टेस्ट गिने जाएँगे, पर आप “गेस्ट” दिखेंगे। आपका ईमेल और टाइप किया टेक्स्ट कभी नहीं दिखता।"),
                13, FontWeights.SemiBold, "Muted", wrap: true));
            box.Content = content;
            // The box is disabled while Patch runs, so repeated clicks cannot send overlapping
            // updates. The value sent is the inverse of the new checked state, and an unset state
            // counts as unchecked.
            box.Click += async (_, _) => { box.IsEnabled = false; await Account.Patch(new { boardsHidden = !(box.IsChecked ?? false) }); box.IsEnabled = true; };
            col.Children.Add(box);
            var card = Card(col);
            card.Margin = new Thickness(0, 0, 0, 16);
            return card;
        }

        /// <summary>
        /// The header holds either the ghost button or the confirmation row. Each toggle of
        /// _confirmAll rebuilds the whole page rather than swapping just this control.
        /// </summary>
        UIElement Devices()
        {
            var col = new StackPanel();
            var head = new DockPanel();
            UIElement allBtn;
            if (_confirmAll)
            {
                var row = new StackPanel { Orientation = Orientation.Horizontal };
                row.Children.Add(new TextBlock { Text = L.T("Sign out of every device?", "हर डिवाइस से साइन आउट करें?"), FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) });
                // The flag is cleared only after LogoutEverywhere completes, so the confirmation
                // row stays up while the call is pending.
                row.Children.Add(Ui.Button(L.T("Yes", "हाँ"), "BtnPrimary", async (_, _) => { await Account.LogoutEverywhere(); _confirmAll = false; Render(); }));
                var no = Ui.Button(L.T("No", "नहीं"), "BtnSecondary", (_, _) => { _confirmAll = false; Render(); });
                no.Margin = new Thickness(8, 0, 0, 0);
                row.Children.Add(no);
                allBtn = row;
            }
            else
            {
                var b = new Button { Style = Ui.S("BtnGhost"), Content = L.T("Log out everywhere", "हर जगह से लॉग आउट") };
                b.Click += (_, _) => { _confirmAll = true; Render(); };
                allBtn = b;
            }
            DockPanel.SetDock(allBtn, Dock.Right);
            head.Children.Add(allBtn);
            head.Children.Add(H2("💻 " + L.T("Signed-in devices", "साइन इन वाले डिवाइस")));
            col.Children.Add(head);
            // A null list shows "Loading…", and an empty list shows no rows at all, only the
            // footnote below.
            if (_sessions is null)
                col.Children.Add(M(Ui.Text(L.T("Loading…", "लोड हो रहा है…"), 13, FontWeights.SemiBold, "Muted", wrap: true), 8));
            else
                foreach (var s in _sessions)
                {
                    var row = new Grid { Margin = new Thickness(0, 10, 0, 0) };
                    row.ColumnDefinitions.Add(new ColumnDefinition());
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    var left = new StackPanel();
                    left.Children.Add(Ui.Text(GtApi.DescribeDevice(s.UserAgent) + (s.Current ? "  ·  " + L.T("This device", "यह डिवाइस") : ""), 14, FontWeights.Bold, "InkStrong", wrap: true));
                    left.Children.Add(Ui.Text(L.T("Last active", "आख़िरी बार") + " " + s.LastSeenAt.ToLocalTime().ToString("d MMM yyyy, h:mm tt", System.Globalization.CultureInfo.GetCultureInfo(L.Hi ? "hi-IN" : "en-IN")), 12, FontWeights.SemiBold, "Muted", wrap: true));
                    row.Children.Add(left);
                    // The row for the current session has no sign-out button; this device signs
                    // out through the header button instead.
                    if (!s.Current)
                    {
                        var id = s.Id;
                        var signOut = new Button { Style = Ui.S("BtnGhost"), Content = L.T("Sign out", "साइन आउट") };
                        // Only a true result from RevokeSession triggers a refetch and rebuild. On
                        // false the list and page stay as they were.
                        signOut.Click += async (_, _) => { if (await Api.RevokeSession(id)) { _sessions = await Api.Sessions(); Render(); } };
                        Grid.SetColumn(signOut, 1);
                        row.Children.Add(signOut);
                    }
                    col.Children.Add(row);
                }
            col.Children.Add(M(Ui.Text(L.T("A free account stays signed in on one device, a pass on two: signing in somewhere new signs out the device used longest ago.",
                "मुफ़्त अकाउंट एक डिवाइस पर, पास वाला दो पर साइन इन रहता है: नई जगह साइन इन करने पर सबसे पुराने इस्तेमाल वाला डिवाइस साइन आउट हो जाता है।"),
                12, FontWeights.SemiBold, "Muted", wrap: true), 12));
            var card = Card(col);
            card.Margin = new Thickness(0, 0, 0, 16);
            return card;
        }

        /// <summary>
        /// The status line depends on Updater.Now. Only Ready, Downloading, UpToDate and Failed
        /// have text; any other state, Checking included, falls through to null and shows no line.
        /// </summary>
        UIElement ThisApp()
        {
            var col = new StackPanel();
            col.Children.Add(H2("🪟 " + L.T("This app", "यह ऐप")));
            col.Children.Add(M(Ui.Text("Government Typing " + L.T("for Windows, version ", "Windows के लिए, वर्ज़न ") + Updater.RunningText,
                14, FontWeights.Bold, "Ink", wrap: true), 8));
            string? status = Updater.Now switch
            {
                Updater.State.Ready => L.T("Version " + Updater.Latest?.Version + " is ready to install.", "वर्ज़न " + Updater.Latest?.Version + " इंस्टॉल के लिए तैयार है।"),
                Updater.State.Downloading => L.T("Downloading version " + Updater.Latest?.Version + "…", "वर्ज़न " + Updater.Latest?.Version + " डाउनलोड हो रहा है…"),
                Updater.State.UpToDate => L.T("✓ You have the latest version", "✓ आपके पास नया वर्ज़न है"),
                Updater.State.Failed => L.T("Couldn't check for updates. Check your internet.", "अपडेट नहीं देख पाए। इंटरनेट जाँचें।"),
                _ => null,
            };
            if (status is not null) col.Children.Add(M(Ui.Text(status, 13, FontWeights.SemiBold, "Muted", wrap: true), 4));
            // ready is captured when the page is built. Updater.Changed triggers Render, so the
            // button's label, style and action are rebuilt whenever the state moves.
            var ready = Updater.Now == Updater.State.Ready;
            var check = Ui.Button(ready ? L.T("Restart to update", "अपडेट के लिए रीस्टार्ट करें") : L.T("Check for updates", "अपडेट देखें"),
                ready ? "BtnPrimary" : "BtnSecondary",
                async (_, _) => { if (ready) Updater.Install(); else await Updater.Check(); });
            // The button is disabled during Checking and Downloading, so no second check can start
            // mid-operation.
            check.IsEnabled = Updater.Now != Updater.State.Checking && Updater.Now != Updater.State.Downloading;
            check.HorizontalAlignment = HorizontalAlignment.Left;
            check.Margin = new Thickness(0, 12, 0, 0);
            col.Children.Add(check);
            // The line appears only when Uploader.Waiting is above zero, and it shows that count.
            var waiting = Uploader.Waiting;
            if (waiting > 0)
                col.Children.Add(M(Ui.Text(L.T(string.Format("{0} results are waiting for the internet and will be sent by themselves.", waiting),
                    string.Format("{0} रिज़ल्ट इंटरनेट का इंतज़ार कर रहे हैं, अपने आप भेज दिए जाएँगे।", waiting)), 12, FontWeights.SemiBold, "Muted", wrap: true), 10));
            return Card(col);
        }
    }
}
