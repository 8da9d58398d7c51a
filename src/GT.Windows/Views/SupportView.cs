/*
 * Runs a help screen with two modes, rebuilt from fields on every change. The chat mode sends the
 * running conversation to the support API and shows replies. When a reply or a limit calls for it,
 * a form sends the question as a ticket with up to three screenshots. The thread mode shows one
 * ticket's messages and lets the user reply or close it. Every event handler changes fields and
 * then calls Rerender, which rebuilds the whole tree through Render and keeps the scroll position.
 * The chat and the handoff flag are static, so they outlive any one view.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GT.Core.Api;
using GT.Windows.Reader;
using GT.Windows.Views.Learn;
using Microsoft.Win32;

namespace GT.Windows.Views
{
    public class SupportView : UserControl
    {
        /// <summary>
        /// Static, so the conversation is shared by every SupportView instance and survives when
        /// the view is closed and opened again; StartOver and a successful ticket submit are the
        /// places that clear it.
        /// </summary>
        static readonly List<ChatMsg> Chat = new List<ChatMsg>();
        /// <summary>
        /// Set from the last support reply's Handoff flag; when true, the "Still need help?" box
        /// and its button use the stronger yellow and primary styles. It is static like Chat, so it
        /// stays in step with the shared conversation.
        /// </summary>
        static bool _handoff;
        const string Site = "https://typing-practice.example";

        /// <summary>
        /// English and Hindi pairs for the starter chips, shown only while Chat is empty; clicking
        /// one asks that text as if it had been typed.
        /// </summary>
        static readonly (string en, string hi)[] Quick =
        {
            ("I paid but my pass is not showing", "मैंने पेमेंट किया लेकिन पास नहीं दिख रहा"),
            ("Why is my score not on the leaderboard?", "मेरा स्कोर लीडरबोर्ड पर क्यों नहीं है?"),
            ("How is my net speed worked out?", "मेरी नेट स्पीड कैसे निकलती है?"),
            ("I can't sign in to my account", "मैं अपने अकाउंट में साइन इन नहीं कर पा रहा"),
        };

        /// <summary>
        /// Context passed in by the caller, cut to at most 120 characters, shown above the chat and
        /// sent along with a new ticket; null when the caller gave nothing or only whitespace.
        /// </summary>
        readonly string _about;
        /// <summary>
        /// _thinking is true while a chat request is in flight and disables the input and Ask
        /// button. _sending is true while the send-to-support form is shown.
        /// </summary>
        bool _thinking, _sending, _copied;
        /// <summary>
        /// Draft texts live in fields rather than in the text boxes, because every render creates
        /// new boxes. The two problem fields hold error codes for the send form and the open
        /// thread, read through ProblemText.
        /// </summary>
        string _draft = "", _sendProblem, _threadProblem, _ticketText = "", _replyText = "";
        /// <summary>
        /// _busy is true while a ticket submit or thread reply is in flight. _sent shows the
        /// "Message received" card after a successful submit, until OpenSendWith hides it again.
        /// </summary>
        bool _busy, _sent;
        /// <summary>
        /// The user's ticket list, null until loaded or when signed out; MyQuestions treats null
        /// the same as an empty list.
        /// </summary>
        TicketList _tickets;
        /// <summary>
        /// When not null, Render draws this ticket's thread instead of the chat screen.
        /// </summary>
        Ticket _open;
        /// <summary>
        /// Error code from the last chat request, cleared when a new question is asked or the chat
        /// starts over.
        /// </summary>
        string _problem;
        TextBox _input;
        ScrollViewer _scroll;
        /// <summary>
        /// Screenshots waiting to go with a new ticket, already shrunk to JPEG bytes; _replyShots
        /// holds the same for a reply in the open thread. ShotRow keeps each list at three at most.
        /// </summary>
        readonly List<byte[]> _shots = new List<byte[]>();
        readonly List<byte[]> _replyShots = new List<byte[]>();
        public SupportView(string about = null)
        {
            // For example, a 150-character context keeps only its first 120 characters.
            _about = string.IsNullOrWhiteSpace(about) ? null
                     : (about.Length > 120 ? about.Substring(0, 120) : about);
            // The first render happens before any tickets load, so "My questions" starts empty and
            // fills in once LoadTickets finishes and rerenders.
            Render();
            Loaded += (s, e) => _input?.Focus();
            // Queued on the view's dispatcher so the rebuild runs on its UI thread. On sign-out
            // the list is dropped first, because LoadTickets returns early and would otherwise
            // leave the previous user's tickets on screen.
            System.Action changed = () => Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (!Account.SignedIn) _tickets = null;
                LoadTickets();
                Rerender();
            }));
            Account.Changed += changed;
            // Detached on unload so a view that has been removed stops reloading and rebuilding
            // when the account changes.
            Unloaded += (s, e) => Account.Changed -= changed;
            LoadTickets();
        }

        /// <summary>
        /// Async void, so callers go on without waiting; the screen rebuilds once the list arrives.
        /// Nothing happens when signed out.
        /// </summary>
        async void LoadTickets()
        {
            if (!Account.SignedIn) return;
            _tickets = await Services.Api.MyTickets();
            Rerender();
        }

        static TextBlock T(string text, double size, FontWeight weight, string brush)
            => P.Hi(Ui.Text(text, size, weight, brush, true));

        /// <summary>
        /// Opens the address with the shell; any failure to start it is ignored, so a click simply
        /// does nothing.
        /// </summary>
        static void Browse(string url)
        {
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
            catch (System.Exception) { }
        }

        /// <summary>
        /// Turns a problem code from the API or from Shrink into a message; codes come from
        /// AskAsync, SubmitTicket, ShotRow and thread replies.
        /// </summary>
        static string ProblemText(string p)
        {
            switch (p)
            {
                // The limit message depends on sign-in, because only a signed-in user can send the
                // question on as a ticket.
                case "limit": return Account.SignedIn
                    ? L.T("You've asked a lot today. Send your question to our team below and we'll reply.", "आज आपने बहुत सवाल पूछ लिए। अपना सवाल नीचे हमारी टीम को भेजें, हम जवाब देंगे।")
                    : L.T("You've asked a lot today. Sign in to ask more, or to send your question to our team.", "आज आपने बहुत सवाल पूछ लिए। और पूछने या हमारी टीम को भेजने के लिए साइन इन करें।");
                case "too_many_open": return L.T("You already have 5 open questions. Wait for our reply, or close one that is solved.", "आपके 5 सवाल पहले से खुले हैं। हमारे जवाब का इंतज़ार करें, या हल हो चुका सवाल बंद करें।");
                case "images_off": return L.T("Screenshots can't be sent right now. Remove them and send the text.", "अभी स्क्रीनशॉट नहीं भेजे जा सकते। उन्हें हटाकर सिर्फ़ लिखा हुआ भेजें।");
                case "too_large": return L.T("That picture is too large. Use a screenshot under 20 MB.", "यह तस्वीर बहुत बड़ी है। 20 MB से छोटा स्क्रीनशॉट लगाएँ।");
                case "bad_image": return L.T("Use a JPG, PNG or WebP picture.", "JPG, PNG या WebP तस्वीर लगाएँ।");
                case "text": return L.T("Write a few words first.", "पहले कुछ शब्द लिखें।");
                case "full": return L.T("This conversation is full. Please ask a new question.", "यह बातचीत भर गई है। कृपया नया सवाल पूछें।");
                case "signin": return L.T("Please sign in again.", "कृपया फिर से साइन इन करें।");
                // Any code not listed above, including an unexpected one from the server, gets the
                // connection message.
                default: return L.T("Couldn't reach us. Check your internet and try again.", "हम तक नहीं पहुँच पाए। इंटरनेट देखें और फिर कोशिश करें।");
            }
        }

        static FrameworkElement Mark()
        {
            // The support avatar, shown beside each support message.
            var img = new Image { Width = 22, Height = 22, Stretch = Stretch.Uniform };
            // If the logo can't be loaded, the avatar shows as an empty white circle rather than
            // failing the whole render.
            try { img.Source = new BitmapImage(new System.Uri("pack://application:,,,/Assets/logo.png")); } catch (System.Exception) { }
            RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.HighQuality);
            return new Border
            {
                Width = 32, Height = 32, CornerRadius = new CornerRadius(16),
                BorderThickness = new Thickness(2), BorderBrush = Ui.B("Line"),
                Background = Brushes.White, Child = img,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(0, 0, 8, 4),
            };
        }

        /// <summary>
        /// Builds a chat row. "you" messages sit on the right with a tinted background and a
        /// flatter bottom-right corner; any other sender sits on the left after the support avatar,
        /// with a flatter bottom-left corner.
        /// </summary>
        static FrameworkElement Bubble(string from, UIElement body)
        {
            // Only the exact string "you" counts as the user; RenderThread maps every other sender
            // to "support" before calling this.
            var mine = from == "you";
            var inner = new StackPanel();
            inner.Children.Add(T((mine ? L.T("You", "आप") : L.T("Support", "सहायता")).ToUpperInvariant(),
                11, FontWeights.Black, "Muted"));
            inner.Children.Add(body);
            var bubble = new Border
            {
                CornerRadius = mine ? new CornerRadius(16, 16, 6, 16) : new CornerRadius(16, 16, 16, 6),
                BorderThickness = new Thickness(2),
                BorderBrush = mine ? new SolidColorBrush(Color.FromArgb(77, 43, 151, 221)) : Ui.B("Line"),
                Background = mine ? Ui.B("PrimarySoft") : Brushes.White,
                Padding = new Thickness(16, 10, 16, 10),
                Child = inner,
            };
            // The window resizes freely, so the bubble can never be wider than
            // most of the space it sits in.
            var row = new DockPanel { LastChildFill = false, Margin = new Thickness(0, 0, 0, 12) };
            if (!mine)
            {
                var mark = Mark();
                DockPanel.SetDock(mark, Dock.Left);
                row.Children.Add(mark);
            }
            DockPanel.SetDock(bubble, mine ? Dock.Right : Dock.Left);
            row.Children.Add(bubble);
            // Recomputed on every resize: a 600-pixel row caps the bubble at 510, while a
            // 100-pixel row gives 85, which is raised to the 120-pixel floor.
            row.SizeChanged += (s, e) => bubble.MaxWidth = System.Math.Max(120d, e.NewSize.Width * 0.85);
            return row;
        }

        /// <summary>
        /// Chat messages are text only; screenshots appear only in ticket threads.
        /// </summary>
        static FrameworkElement Message(ChatMsg m)
        {
            var body = T(m.Text, 14, FontWeights.SemiBold, "InkStrong");
            body.Margin = new Thickness(0, 2, 0, 0);
            body.LineHeight = 22;
            return Bubble(m.From, body);
        }

        /// <summary>
        /// Rebuilds the whole chat screen from fields: header, optional test context, chat card,
        /// sent notice, send or sign-in card, and the ticket list. Each call replaces Content and
        /// _input, so anything held in the old controls is lost unless it is kept in a field.
        /// </summary>
        void Render()
        {
            // An open ticket takes over the whole screen; none of the chat parts are drawn.
            if (_open != null) { RenderThread(); return; }

            var column = Ui.Column(768);
            column.Margin = new Thickness(24, 40, 24, 48);

            var head = new DockPanel();
            var pingu = Ui.Pingu("hug", 88);
            pingu.Margin = new Thickness(0, 0, 16, 0);
            DockPanel.SetDock(pingu, Dock.Left);
            head.Children.Add(pingu);
            var titles = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            titles.Children.Add(T(L.T("Help & Support", "सहायता"), 30, FontWeights.Black, "InkStrong"));
            titles.Children.Add(T(L.T("Ask about tests, scoring, passes or your account, in English or Hindi.", "टेस्ट, स्कोर, पास या अकाउंट के बारे में पूछें, हिंदी या अंग्रेज़ी में।"), 14, FontWeights.SemiBold, "Muted").M(top: 4));
            head.Children.Add(titles);
            column.Children.Add(head);

            if (_about != null)
            {
                column.Children.Add(new Border
                {
                    Margin = new Thickness(0, 20, 0, 0), Padding = new Thickness(16, 8, 16, 8),
                    CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(2),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(77, 47, 128, 237)),
                    Background = Ui.B("BlueSoft"),
                    Child = T(L.T("About your test:", "आपके टेस्ट के बारे में:") + " " + _about, 14, FontWeights.Bold, "InkStrong"),
                });
            }

            var card = new StackPanel();
            // An empty chat shows the starter chips; otherwise it shows the conversation, plus a
            // "•••" support bubble while an answer is pending.
            if (Chat.Count == 0)
            {
                card.Children.Add(T(L.T("How can we help?", "हम कैसे मदद करें?"), 16, FontWeights.Black, "InkStrong"));
                var chips = new WrapPanel { Margin = new Thickness(0, 12, 0, 0) };
                foreach (var (en, hi) in Quick)
                {
                    var q = L.T(en, hi);
                    var chip = T(q, 14, FontWeights.Bold, "Ink");
                    var pill = new Border
                    {
                        CornerRadius = new CornerRadius(999), BorderThickness = new Thickness(2),
                        BorderBrush = Ui.B("Line"), Background = Brushes.White,
                        Padding = new Thickness(12, 6, 12, 6), Margin = new Thickness(0, 0, 8, 8),
                        Child = chip, Cursor = Cursors.Hand,
                    };
                    pill.MouseEnter += (s, e) => { pill.BorderBrush = Ui.B("Blue"); pill.Background = Ui.B("BlueSoft"); };
                    pill.MouseLeave += (s, e) => { pill.BorderBrush = Ui.B("Line"); pill.Background = Brushes.White; };
                    // q is declared inside the loop, so each chip asks its own question and not
                    // the last one.
                    pill.MouseLeftButtonUp += (s, e) => Ask(q);
                    chips.Children.Add(pill);
                }
                card.Children.Add(chips);
            }
            else
            {
                foreach (var m in Chat) card.Children.Add(Message(m));
                if (_thinking) card.Children.Add(Bubble("support", T("•••", 18, FontWeights.Black, "Muted")));
            }

            // The chat error appears under the messages, whether or not the chat is empty.
            if (_problem != null)
                card.Children.Add(T(ProblemText(_problem), 14, FontWeights.Bold, "Red").M(top: 12));

            // The offer to send to a person appears only after at least one support reply, and not
            // while a reply is pending or the send form is already open.
            if (Chat.Exists(m => m.From == "support") && !_thinking && !_sending)
            {
                var offer = new WrapPanel { VerticalAlignment = VerticalAlignment.Center };
                offer.Children.Add(T(L.T("Still need help?", "अभी भी मदद चाहिए?"), 14, FontWeights.Bold, "InkStrong").M(right: 12));
                ((TextBlock)offer.Children[0]).VerticalAlignment = VerticalAlignment.Center;
                var send = P.Btn("🛟  " + L.T("Send to support", "सपोर्ट को भेजें"),
                    _handoff ? "BtnPrimary" : "BtnSecondary", OpenSend);
                offer.Children.Add(send);
                card.Children.Add(new Border
                {
                    Margin = new Thickness(0, 16, 0, 0), Padding = new Thickness(16, 12, 16, 12),
                    CornerRadius = new CornerRadius(12), Background = Ui.B(_handoff ? "YellowSoft" : "Surface2"),
                    Child = offer,
                });
            }

            var controls = new DockPanel { Margin = new Thickness(0, 16, 0, 0) };
            // The button passes the input's current text straight to Ask, which trims and checks
            // it again.
            var ask = P.Btn("➤", "BtnPrimary", () => Ask(_input.Text), false);
            // Empty or whitespace-only drafts can't be sent, and neither can anything while a
            // reply is pending; the TextChanged handler below keeps this in step as the user
            // types.
            ask.IsEnabled = !_thinking && _draft.Trim().Length > 0;
            ask.ToolTip = L.T("Ask", "पूछें");
            ask.VerticalAlignment = VerticalAlignment.Bottom;
            ask.Margin = new Thickness(8, 0, 0, 0);
            DockPanel.SetDock(ask, Dock.Right);
            controls.Children.Add(ask);

            // The draft is put back into the new box, so text being typed survives a rebuild.
            _input = new TextBox
            {
                Style = Ui.S("Field"), AcceptsReturn = true, TextWrapping = TextWrapping.Wrap,
                MinHeight = 48, MaxHeight = 160, VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                MaxLength = 2000, Text = _draft, IsEnabled = !_thinking, FontFamily = Ui.F("Hindi"),
                SpellCheck = { IsEnabled = false },
            };
            var placeholder = T(L.T("Type your question…", "अपना सवाल लिखें…"), 14, FontWeights.SemiBold, "Muted");
            placeholder.IsHitTestVisible = false;
            placeholder.Margin = new Thickness(14, 13, 0, 0);
            // The placeholder sits over the box in the same Grid cell and does not take mouse
            // hits, so clicks reach the TextBox. It is hidden as soon as the draft has any
            // character, even a space.
            placeholder.Visibility = _draft.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            // Keeps _draft in step as the user types, so the next Render can restore it and the
            // placeholder and button states stay right without a rebuild.
            _input.TextChanged += (s, e) =>
            {
                _draft = _input.Text;
                placeholder.Visibility = _draft.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
                ask.IsEnabled = !_thinking && _draft.Trim().Length > 0;
            };
            _input.PreviewKeyDown += (s, e) =>
            {
                // Enter asks the question and stops the newline; Shift+Enter falls through, and
                // AcceptsReturn adds a line break.
                if (e.Key == Key.Return && (Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                {
                    e.Handled = true;
                    Ask(_input.Text);
                }
            };
            // Input and placeholder share one Grid cell, so the placeholder overlays the box's
            // top-left corner.
            var field = new Grid();
            field.Children.Add(_input);
            field.Children.Add(placeholder);
            controls.Children.Add(field);
            card.Children.Add(controls);

            // "Start over" appears only once there is something to clear.
            if (Chat.Count > 0)
            {
                var restart = P.Link("↺  " + L.T("Start over", "फिर से शुरू करें").ToUpperInvariant(), StartOver, 12);
                restart.Margin = new Thickness(4, 10, 0, 0);
                restart.Foreground = Ui.B("Muted");
                card.Children.Add(restart);
            }

            var wrap = Ui.Card(card, new Thickness(20));
            wrap.Margin = new Thickness(0, 24, 0, 0);
            column.Children.Add(wrap);

            // Shown after a successful submit, until the send form is opened again.
            if (_sent)
            {
                var sent = new StackPanel();
                sent.Children.Add(T(L.T("Message received ✓", "संदेश मिल गया ✓"), 16, FontWeights.Black, "InkStrong"));
                sent.Children.Add(T(L.T("We'll reply to you shortly. You'll see the answer below and get an email.", "हम जल्द ही जवाब देंगे। जवाब नीचे दिखेगा और ईमेल भी आएगा।"), 14, FontWeights.SemiBold, "Muted"));
                column.Children.Add(new Border
                {
                    CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(2),
                    BorderBrush = Ui.B("Green"), Background = Ui.B("GreenSoft"),
                    Padding = new Thickness(20), Margin = new Thickness(0, 24, 0, 0), Child = sent,
                });
            }

            // A signed-in user gets the ticket form. A signed-out user gets a sign-in prompt
            // instead, whose button goes to the login route with a return to support.
            if (_sending && Account.SignedIn)
            {
                column.Children.Add(SendCard());
            }
            else if (_sending)
            {
                var setup = new DockPanel();
                var signInPingu = Ui.Pingu("curious", 72);
                signInPingu.Margin = new Thickness(0, 0, 16, 0);
                DockPanel.SetDock(signInPingu, Dock.Left);
                setup.Children.Add(signInPingu);
                var go = new StackPanel { Width = 256, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(16, 0, 0, 0) };
                var signIn = P.Btn(L.T("Sign in", "साइन इन"), "BtnPrimary",
                    () => Nav.Go("/login?next=/support"), true);
                signIn.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                go.Children.Add(signIn);
                DockPanel.SetDock(go, Dock.Right);
                setup.Children.Add(go);

                var words = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                words.Children.Add(T(L.T("Sign in to send it to our team", "हमारी टीम को भेजने के लिए साइन इन करें"), 18, FontWeights.Black, "InkStrong"));
                words.Children.Add(T(L.T("So we can see your account and reply to you here and by email.", "ताकि हम आपका अकाउंट देख सकें और यहाँ व ईमेल पर जवाब दे सकें।"), 14, FontWeights.SemiBold, "Muted"));
                setup.Children.Add(words);
                var wrap2 = Ui.Card(setup, new Thickness(24));
                wrap2.Margin = new Thickness(0, 24, 0, 0);
                column.Children.Add(wrap2);
            }

            // The ticket list is shown only while signed in; the constructor's Account.Changed
            // handler rebuilds when that changes.
            if (Account.SignedIn) column.Children.Add(MyQuestions());

            // _scroll is replaced on every render; Rerender reads the old offset before calling
            // Render and applies it to the new viewer afterwards.
            _scroll = Ui.Scroll(column);
            Content = _scroll;
        }

        // Shrinks a picture to at most 1600 pixels on its longer side and saves
        // it as a JPEG; pictures over 20 MB are refused.
        static byte[] Shrink(string path, out string problem)
        {
            problem = null;
            try
            {
                // The size check runs on the file before it is read: 20 × 1048576 is 20,971,520
                // bytes, and a file of exactly that size still passes.
                if (new FileInfo(path).Length > 20 * 1048576)
                {
                    problem = "too_large";
                    return null;
                }
                var src = GT.Windows.Reader.Picture.FromPhoto(File.ReadAllBytes(path));
                BitmapSource bitmap = BitmapSource.Create(src.Width, src.Height, 96, 96,
                    PixelFormats.Bgr32, null, src.Pixels, src.Stride);
                // The longer side is scaled to 1600 at most. A 4000×3000 photo gets 1600/4000 =
                // 0.4 and becomes 1600×1200; a 1200×800 photo gives 1.33, capped to 1, and stays
                // as it is.
                var scale = System.Math.Min(1.0, 1600.0 / System.Math.Max(src.Width, src.Height));
                if (scale < 1) bitmap = new TransformedBitmap(bitmap,
                    new ScaleTransform(scale, scale));
                // Every accepted picture is sent as JPEG at quality 85, whatever format it came
                // in.
                var encoder = new JpegBitmapEncoder { QualityLevel = 85 };
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                using (var stream = new MemoryStream())
                {
                    encoder.Save(stream);
                    return stream.ToArray();
                }
            }
            catch (System.Exception) { problem = "bad_image"; return null; }
        }

        /// <summary>
        /// Draws thumbnails for one screenshot list with a remove button on each, plus an add
        /// button while fewer than three are attached. Both the ticket form and the thread reply
        /// use this, and changed is their rerender callback.
        /// </summary>
        UIElement ShotRow(List<byte[]> shots, System.Action changed)
        {
            var row = new WrapPanel { Margin = new Thickness(0, 10, 0, 0) };
            for (var i = 0; i < shots.Count; i++)
            {
                // Each button captures its own index. A removal rerenders at once through changed,
                // so the buttons are rebuilt with new indices before another click can use a stale
                // one.
                var at = i;
                var img = new Image { Width = 80, Height = 80, Stretch = Stretch.UniformToFill };
                try
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.StreamSource = new MemoryStream(shots[i]);
                    // Decoded at 160 pixels wide, twice the 80-pixel cell, rather than at full
                    // size. OnLoad reads the stream during EndInit, so the bitmap does not depend
                    // on the stream later.
                    bitmap.DecodePixelWidth = 160;
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    img.Source = bitmap;
                }
                catch (System.Exception) { }
                var remove = new Button
                {
                    Content = "✕", Style = Ui.S("BtnGhost"), Padding = new Thickness(4, 0, 4, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top, ToolTip = L.T("Remove", "हटाएँ"),
                };
                remove.Click += (s, e) => { shots.RemoveAt(at); changed(); };
                var cell = new Grid { Margin = new Thickness(0, 0, 8, 0) };
                cell.Children.Add(new Border
                {
                    CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(2),
                    BorderBrush = Ui.B("Line"), ClipToBounds = true, Child = img,
                });
                cell.Children.Add(remove);
                row.Children.Add(cell);
            }
            // The add button disappears once three screenshots are attached.
            if (shots.Count < 3)
            {
                var add = P.Btn("🖼  " + L.T("Add screenshot", "स्क्रीनशॉट जोड़ें"), "BtnSecondary", () =>
                {
                    var dialog = new OpenFileDialog
                    {
                        Filter = L.T("Pictures", "तस्वीरें") + "|*.jpg;*.jpeg;*.png",
                        Multiselect = true,
                    };
                    if (dialog.ShowDialog(Window.GetWindow(this)) != true) return;
                    // Only as many files as there are free slots are used. With one screenshot
                    // already attached and four files picked, only the first two are tried.
                    foreach (var path in System.Linq.Enumerable.Take(dialog.FileNames, 3 - shots.Count))
                    {
                        // A file Shrink refuses is skipped. Its code goes to the error field of
                        // whichever list this row serves, so with several failures the last one is
                        // shown.
                        var picture = Shrink(path, out var problem);
                        if (picture != null) shots.Add(picture);
                        else if (shots == _shots) _sendProblem = problem;
                        else _threadProblem = problem;
                    }
                    changed();
                }, true);
                add.VerticalAlignment = VerticalAlignment.Center;
                row.Children.Add(add);
            }
            return row;
        }

        /// <summary>
        /// Builds the ticket form from _ticketText, _shots, _sendProblem and _busy. Closing it only
        /// hides it; the text and screenshots stay for next time.
        /// </summary>
        UIElement SendCard()
        {
            var stack = new StackPanel();
            var head = new DockPanel();
            var close = new Button { Content = "✕", Style = Ui.S("BtnGhost"), ToolTip = L.T("Close", "बंद करें") };
            close.Click += (s, e) => { _sending = false; Rerender(); };
            DockPanel.SetDock(close, Dock.Right);
            head.Children.Add(close);
            head.Children.Add(T(L.T("Send to support", "सपोर्ट को भेजें"), 18, FontWeights.Black, "InkStrong"));
            stack.Children.Add(head);
            stack.Children.Add(T(L.T("Your question, with any details", "आपका सवाल, पूरी जानकारी के साथ"), 12, FontWeights.Black, "Muted").M(top: 12, bottom: 6));

            var box = new TextBox
            {
                Style = Ui.S("Field"), Text = _ticketText, AcceptsReturn = true, TextWrapping = System.Windows.TextWrapping.Wrap,
                MinHeight = 110, MaxLength = 4000, VerticalContentAlignment = VerticalAlignment.Top,
                FontFamily = Ui.F("Hindi"),
            };
            // Writes to the field on each keystroke without rerendering, so typing is not
            // interrupted and the text survives the next rebuild.
            box.TextChanged += (s, e) => _ticketText = box.Text;
            stack.Children.Add(box);
            stack.Children.Add(T(L.T("A screenshot helps with payment and score questions. Only our team sees it.", "पेमेंट और स्कोर के सवालों में स्क्रीनशॉट मदद करता है। इसे सिर्फ़ हमारी टीम देखती है।"), 12, FontWeights.SemiBold, "Muted").M(top: 8));
            stack.Children.Add(ShotRow(_shots, () => Rerender(true)));
            if (_sendProblem != null)
                stack.Children.Add(T(ProblemText(_sendProblem), 13, FontWeights.Bold, "Red").M(top: 10));
            // While a submit is in flight the label changes and the button is disabled, which
            // keeps the same ticket from being sent twice.
            var send = P.Btn("➤  " + (_busy ? L.T("Sending…", "भेजा जा रहा है…") : L.T("Send", "भेजें")), "BtnPrimary", SubmitTicket);
            send.IsEnabled = !_busy;
            send.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            send.Margin = new Thickness(0, 12, 0, 0);
            stack.Children.Add(send);
            var card = Ui.Card(stack, new Thickness(20));
            card.Margin = new Thickness(0, 24, 0, 0);
            return card;
        }

        /// <summary>
        /// Async void, started from the Send button or DevAsk, which waits on _busy instead. Text
        /// under two characters after trimming is refused without any request.
        /// </summary>
        async void SubmitTicket()
        {
            var text = _ticketText.Trim();
            if (text.Length < 2) { _sendProblem = "text"; Rerender(true); return; }
            // The rerender here shows the "Sending…" state before the request starts.
            _busy = true; _sendProblem = null; Rerender(true);
            // When the last chat message is the question itself, it is left out
            // of the transcript so it is not sent twice.
            var transcript = Chat.Count > 0 && Chat[Chat.Count - 1].From == "you"
                && Chat[Chat.Count - 1].Text == text
                ? new List<ChatMsg>(Chat.GetRange(0, Chat.Count - 1))
                : new List<ChatMsg>(Chat);
            // The screenshots go with the ticket; _shots is cleared only after the API reports no
            // problem.
            var result = await Services.Api.NewTicket(text, transcript, L.Hi ? "hi" : "en", _about, _shots);
            _busy = false;
            // On failure the typed text, screenshots and chat are all kept, so the user can change
            // and send again.
            if (result.Problem != null) { _sendProblem = result.Problem; Rerender(true); return; }
            // On success the form, screenshots and chat are all reset, and the "Message received"
            // card is shown.
            _sent = true; _sending = false; _ticketText = ""; _shots.Clear(); Chat.Clear(); _handoff = false;
            // The list is reloaded so the new ticket shows under "My questions".
            _tickets = await Services.Api.MyTickets();
            Rerender(true);
        }

        /// <summary>
        /// Picks the ticket's status chip: "closed" and "answered" have their own chips, with
        /// "answered" showing "New reply" when the ticket is unread; any other status counts as
        /// waiting.
        /// </summary>
        static Border StatusChip(Ticket tk)
        {
            if (tk.Status == "closed") return Ui.Chip(L.T("Closed", "बंद"), "Muted", null, "Line");
            if (tk.Status == "answered")
                return Ui.Chip(tk.Unread ? L.T("New reply", "नया जवाब") : L.T("Replied", "जवाब आया"),
                    "GreenDark", "GreenSoft", "Green");
            return Ui.Chip(L.T("Waiting for reply", "जवाब का इंतज़ार"), "InkStrong", "YellowSoft", "Yellow");
        }

        UIElement MyQuestions()
        {
            var stack = new StackPanel { Margin = new Thickness(0, 40, 0, 0) };
            stack.Children.Add(T(L.T("My questions", "मेरे सवाल"), 20, FontWeights.Black, "InkStrong"));
            // A list that has not loaded yet and an empty list both show the same help text.
            if (_tickets == null || _tickets.Tickets.Count == 0)
            {
                stack.Children.Add(T(L.T("Questions you send to our team show up here with our replies.", "हमारी टीम को भेजे गए सवाल और हमारे जवाब यहाँ दिखेंगे।"), 14, FontWeights.SemiBold, "Muted").M(top: 6));
                return stack;
            }
            foreach (var tk in _tickets.Tickets)
            {
                var row = new Grid { ColumnDefinitions = { new ColumnDefinition() } };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                var text = new StackPanel();
                text.Children.Add(T(tk.Subject ?? "", 15, FontWeights.Bold, "InkStrong"));
                // Shown in local time as day, short month name, year and 12-hour time, with the
                // culture chosen from L.Hi.
                text.Children.Add(T(tk.UpdatedAt.ToLocalTime().ToString("d MMM yyyy, h:mm tt", CultureInfo.GetCultureInfo(L.Hi ? "hi-IN" : "en-IN")), 12, FontWeights.SemiBold, "Muted"));
                row.Children.Add(text);
                var chip = StatusChip(tk);
                chip.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetColumn(chip, 1);
                row.Children.Add(chip);
                var wrap = Ui.Card(row, new Thickness(16));
                wrap.Margin = new Thickness(0, 10, 0, 0);
                wrap.Cursor = Cursors.Hand;
                // The id is copied per iteration so each card opens its own ticket.
                var id = tk.Id;
                wrap.MouseLeftButtonUp += async (s, e) =>
                {
                    // Fetches the full ticket with its messages; if that returns null, the summary
                    // from the list is opened instead.
                    var full = await Services.Api.GetTicket(id);
                    _open = full ?? tk; _threadProblem = null; Rerender();
                };
                stack.Children.Add(wrap);
            }
            return stack;
        }

        /// <summary>
        /// Draws one ticket: back button, subject with status, each message as a bubble with
        /// clickable screenshots, then a reply box with screenshots and the actions. All reply
        /// state lives in fields, so a rebuild in the middle of a reply keeps the typed text and
        /// attached pictures.
        /// </summary>
        void RenderThread()
        {
            var tk = _open;
            var column = Ui.Column(768);
            var back = P.Btn("←  " + L.T("All my questions", "मेरे सभी सवाल"), "BtnGhost",
                async () => { _open = null; _tickets = await Services.Api.MyTickets(); Rerender(); });
            back.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            column.Children.Add(back);
            {
                var head = new DockPanel { Margin = new Thickness(0, 12, 0, 0) };
                var chip = StatusChip(tk);
                DockPanel.SetDock(chip, Dock.Right);
                head.Children.Add(chip);
                head.Children.Add(T(tk.Subject ?? "", 22, FontWeights.Black, "InkStrong"));
                column.Children.Add(head);
            }

            // Each message's text and any image addresses come from the ticket as returned by the
            // API; image bitmaps load from those addresses.
            foreach (var m in tk.Messages)
            {
                var body = new StackPanel();
                body.Children.Add(T(m.Text ?? "", 15, FontWeights.SemiBold, "InkStrong"));
                if (m.Images.Count > 0)
                {
                    var row = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
                    foreach (var u in m.Images)
                    {
                        var img = new Image { Width = 80, Height = 80, Stretch = Stretch.UniformToFill,
                            Margin = new Thickness(0, 0, 8, 0), Cursor = Cursors.Hand };
                        try
                        {
                            var bitmap = new BitmapImage();
                            bitmap.BeginInit();
                            bitmap.UriSource = new System.Uri(u);
                            bitmap.DecodePixelWidth = 160;
                            bitmap.EndInit();
                            img.Source = bitmap;
                        }
                        catch (System.Exception) { }
                        var link = u;
                        // Clicking a thumbnail opens the full picture through the shell with
                        // Browse.
                        img.MouseLeftButtonUp += (s, e) => Browse(link);
                        row.Children.Add(img);
                    }
                    body.Children.Add(row);
                }
                // Senders other than "you" are drawn as support, so any other sender label shows
                // as a support message.
                var bubble = Bubble(m.From == "you" ? "you" : "support", body);
                bubble.Margin = new Thickness(0, 12, 0, 0);
                column.Children.Add(bubble);
            }

            // A closed ticket still accepts a reply; only the prompt text changes.
            column.Children.Add(T(tk.Status == "closed" ? L.T("Write again to open this question", "यह सवाल फिर खोलने के लिए लिखें") : L.T("Write a reply", "जवाब लिखें"), 12, FontWeights.Black, "Muted").M(top: 24, bottom: 6));
            var reply = new TextBox
            {
                Style = Ui.S("Field"), Text = _replyText, AcceptsReturn = true,
                TextWrapping = System.Windows.TextWrapping.Wrap, MinHeight = 90, MaxLength = 4000,
                VerticalContentAlignment = VerticalAlignment.Top, FontFamily = Ui.F("Hindi"),
            };
            // Like the ticket form, the reply text is kept in a field on each keystroke so
            // rebuilds keep it.
            reply.TextChanged += (s, e) => _replyText = reply.Text;
            column.Children.Add(reply);
            column.Children.Add(ShotRow(_replyShots, () => Rerender(true)));
            if (_threadProblem != null)
                column.Children.Add(T(ProblemText(_threadProblem), 13, FontWeights.Bold, "Red").M(top: 10));
            var actions = new WrapPanel { Margin = new Thickness(0, 12, 0, 0) };
            // Replies to the open ticket. Text under two characters after trimming is refused
            // locally; on success the returned ticket replaces the open one, or the old one is
            // kept if none comes back, and the draft and screenshots are cleared.
            var send = P.Btn("➤  " + L.T("Send", "भेजें"), "BtnPrimary", async () =>
            {
                var text = _replyText.Trim();
                if (text.Length < 2) { _threadProblem = "text"; Rerender(true); return; }
                _busy = true; Rerender(true);
                var result = await Services.Api.ReplyTicket(tk.Id, text, _replyShots);
                _busy = false;
                if (result.Problem != null) { _threadProblem = result.Problem; Rerender(true); return; }
                _open = result.Ticket ?? tk; _replyText = ""; _replyShots.Clear(); _threadProblem = null; Rerender(true);
            });
            // Disabled only in the render after _busy becomes true, which the Rerender before the
            // request provides.
            send.IsEnabled = !_busy;
            actions.Children.Add(send);
            // The close action is offered only while the ticket is not closed already.
            if (tk.Status != "closed")
            {
                var closeIt = P.Btn("✔  " + L.T("Solved, close it", "हल हो गया, बंद करें"), "BtnSecondary", async () =>
                {
                    var result = await Services.Api.CloseTicket(tk.Id);
                    if (result.Problem != null) { _threadProblem = result.Problem; Rerender(true); return; }
                    // Shows the updated ticket, so its status chip changes and the close button
                    // goes away.
                    _open = result.Ticket ?? tk; Rerender();
                });
                closeIt.Margin = new Thickness(8, 0, 0, 0);
                actions.Children.Add(closeIt);
            }
            column.Children.Add(actions);

            _scroll = Ui.Scroll(column);
            Content = _scroll;
        }

        /// <summary>
        /// Returns the text of the latest message the user asked, or an empty string when there is
        /// none.
        /// </summary>
        string LastQuestion() => Chat.LastOrDefault(m => m.From == "you")?.Text ?? "";

        void OpenSend() => OpenSendWith(null);

        /// <summary>
        /// Opens the send form and hides any earlier "Message received" card. The given text, or
        /// else the latest question, fills the form only when the form is empty, so text the user
        /// already typed there is kept.
        /// </summary>
        void OpenSendWith(string text)
        {
            _sending = true; _sent = false; _sendProblem = null;
            if (_ticketText.Length == 0) _ticketText = text ?? LastQuestion();
            Rerender(true);
        }

        void SignIn()
        {
            var question = _draft.Trim().Length > 0 ? _draft.Trim() : LastQuestion();
            if (question.Length > 0)
            {
                try { Clipboard.SetText(question); _copied = true; }
                catch (System.Exception) { }
            }
            Browse(Site + "/login?next=" + System.Uri.EscapeDataString("/support"));
            Rerender(true);
        }

        /// <summary>
        /// Clears the shared chat and the chat-side state and closes the send form. The ticket
        /// draft and attached screenshots are kept.
        /// </summary>
        void StartOver()
        {
            Chat.Clear(); _handoff = false; _problem = null; _sending = false; _copied = false;
            Rerender();
        }

        /// <summary>
        /// Starts the ask without awaiting it; AskAsync rebuilds the screen itself when the reply
        /// comes.
        /// </summary>
        void Ask(string q)
        {
            AskAsync(q);
        }

        /// <summary>
        /// Runs a scripted session of steps separated by '|'. "{send}" opens the form, "{submit}"
        /// submits, "{open}" opens the first ticket, and any other step is asked as a chat question
        /// and awaited before the next.
        /// </summary>
        public async Task DevAsk(string script)
        {
            foreach (var step in script.Split('|'))
            {
                if (step == "{send}") OpenSend();
                else if (step == "{submit}")
                {
                    SubmitTicket();
                    // SubmitTicket is async void, so the script polls _busy every 100 ms for up to
                    // about 10 seconds. If the text is too short, _busy never becomes true and the
                    // loop ends at once.
                    for (var i = 0; i < 100 && _busy; i++) await Task.Delay(100);
                }
                else if (step == "{open}")
                {
                    // Waits up to about 5 seconds for the ticket list to load, then opens the
                    // first ticket if there is one.
                    for (var i = 0; i < 50 && _tickets == null; i++) await Task.Delay(100);
                    if (_tickets?.Tickets.Count > 0)
                    {
                        _open = await Services.Api.GetTicket(_tickets.Tickets[0].Id);
                        Rerender();
                    }
                }
                else await AskAsync(step);
            }
        }

        /// <summary>
        /// Adds the question to the shared chat, sends a copy of the whole chat to the support API,
        /// and then either adds the answer, records a problem, or opens the send form. It returns
        /// without doing anything for empty text or while another question is pending.
        /// </summary>
        async Task AskAsync(string q)
        {
            var text = (q ?? "").Trim();
            // The input box already limits typing to 2000 characters; this also cuts chip and
            // scripted questions to the same length.
            if (text.Length > 2000) text = text.Substring(0, 2000);
            // This guard keeps a second question from being sent while one is pending, whether it
            // comes from Enter, the button or a chip.
            if (text.Length == 0 || _thinking) return;
            Chat.Add(new ChatMsg("you", text));
            _draft = ""; _problem = null; _thinking = true;
            Rerender(true);
            // A copy is sent, so the list can change while the request is in flight without
            // touching what was sent.
            var result = await Services.Api.AskSupport(new List<ChatMsg>(Chat));
            _thinking = false;
            // Over the daily limit, a signed-in member is offered to send the
            // question to our team; with no answer, the question goes there too.
            if (result.Problem != null)
            {
                _problem = result.Problem;
                // The untrimmed q is passed on. OpenSendWith uses it only if the ticket form is
                // still empty.
                if (_problem == "limit" && Account.SignedIn) OpenSendWith(q);
            }
            else if (result.Reply.Offline || string.IsNullOrEmpty(result.Reply.Reply))
                OpenSendWith(q);
            else
            {
                // Only a reply that is online and not empty becomes a support bubble, and it also
                // updates the handoff flag; the other cases leave the flag unchanged.
                Chat.Add(new ChatMsg("support", result.Reply.Reply));
                _handoff = result.Reply.Handoff;
            }
            Rerender(true);
        }

        /// <summary>
        /// Rebuilds the screen, then puts back the old scroll offset, so updates don't jump the
        /// view to the top. toEnd scrolls to the bottom instead, for new messages and form changes.
        /// </summary>
        void Rerender(bool toEnd = false)
        {
            var position = _scroll?.VerticalOffset ?? 0;
            Render();
            _scroll.ScrollToVerticalOffset(position);
            // Deferred to Loaded priority so the new tree has been laid out before scrolling to
            // the end and moving focus with the caret at the end of the text.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (toEnd) _scroll.ScrollToEnd();
                if (_input.IsEnabled) { _input.Focus(); _input.CaretIndex = _input.Text.Length; }
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }
    }
}
