/*
 * Builds a sign-in screen whose content is cleared and rebuilt by Render from a few fields each
 * time something changes. Those fields hold the mode, the reset channel, typed text, the busy and
 * sent flags, the resend countdown and the Google state. Text boxes write into fields as the user
 * types, so a rebuild keeps them. Async handlers set flags, call Render, and await an Account or
 * Services.Api call; then they either leave through Done or rebuild and show an error. ShowError
 * writes into the error panel that the latest EmailForm call stored, so it has to run after
 * Render. A one-second timer counts _wait down and refreshes only the resend label through
 * UpdateWait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GT.Core.Api;

// Sign in, create an account, and reset a password.
// A forgotten password is reset with a code from an authenticator app or by email.

namespace GT.Windows.Views {
    public class LoginView : UserControl {

        /// <summary>
        /// Maps error codes from the login, signup, reset and send-code calls to message pairs,
        /// each passed to L.T as (English, Hindi). Codes not listed here get the generic text in
        /// AuthText.
        /// </summary>
        static readonly Dictionary<string, (string English, string Hindi)> AuthErrors =
            new Dictionary<string, (string, string)> {
                ["bad_email"]      = ("Please check the email address.",
                                      "ईमेल पता जाँच लें।"),
                ["bad_name"]       = ("Please write your name (2 to 60 letters).",
                                      "अपना नाम लिखें (2 से 60 अक्षर)।"),
                ["password_short"] = ("The password needs at least 8 characters.",
                                      "पासवर्ड में कम से कम 8 अक्षर होने चाहिए।"),
                ["password_long"]  = ("The password is too long.",
                                      "पासवर्ड बहुत लंबा है।"),
                ["password_easy"]  = ("That password is too easy to guess. Choose another.",
                                      "यह पासवर्ड आसानी से पता चल सकता है। दूसरा चुनें।"),
                ["exists"]         = ("This email already has an account. Log in, or continue with Google.",
                                      "इस ईमेल का अकाउंट पहले से है। लॉग इन करें या Google से जारी रखें।"),
                ["wrong"]          = ("Wrong email or password. If you joined with Google, use the Google button.",
                                      "ईमेल या पासवर्ड गलत है। Google से जुड़े थे तो Google बटन दबाएँ।"),
                ["wrong_code"]     = ("That code didn't work. Use the newest one, or ask for a new code.",
                                      "यह कोड नहीं चला। सबसे नया कोड डालें या नया कोड मँगाएँ।"),
                ["too_many"]       = ("Too many tries. Please wait a while and try again.",
                                      "बहुत बार कोशिश हुई। थोड़ी देर बाद फिर कोशिश करें।"),
                ["confirm"]        = ("Please confirm it's you first.",
                                      "पहले पुष्टि करें कि यह आप ही हैं।"),
                ["start_again"]    = ("Please start the set-up again.",
                                      "सेटअप फिर से शुरू करें।"),
                ["busy"]           = ("We're busy right now. Try again in a moment.",
                                      "अभी सर्वर व्यस्त है। थोड़ी देर में फिर कोशिश करें।"),
                ["no_mail"]        = ("We can't send emails right now. Use your authenticator app or Google.",
                                      "अभी ईमेल नहीं भेज पा रहे। ऑथेंटिकेटर ऐप या Google का उपयोग करें।"),
                ["offline"]        = ("No connection. Check your internet and try again.",
                                      "कनेक्शन नहीं है। इंटरनेट जाँचकर फिर कोशिश करें।"),
                ["unavailable"]    = ("Email login isn't available right now. Please use Google.",
                                      "ईमेल लॉगिन अभी उपलब्ध नहीं है। Google का उपयोग करें।"),
            };

        /// <summary>
        /// Messages for failure codes from the Google sign-in, looked up in Render. Any code that
        /// is not a key here falls back to the "server" entry, so that key must stay.
        /// </summary>
        static readonly Dictionary<string, (string English, string Hindi)> GoogleErrors =
            new Dictionary<string, (string, string)> {
                ["cancelled"]  = ("Sign-in was cancelled. You can try again any time.",
                                  "साइन इन रद्द हो गया। आप कभी भी फिर से कोशिश कर सकते हैं।"),
                ["expired"]    = ("The sign-in link expired. Please try again.",
                                  "साइन इन लिंक की समय-सीमा खत्म हो गई। फिर से कोशिश करें।"),
                ["state"]      = ("Something didn't match. Please try again.",
                                  "कुछ मेल नहीं खाया। फिर से कोशिश करें।"),
                ["unverified"] = ("Your Google email isn't verified yet.",
                                  "आपका Google ईमेल अभी वेरिफ़ाई नहीं है।"),
                ["google"]     = ("Google didn't respond. Please try again.",
                                  "Google से जवाब नहीं आया। फिर से कोशिश करें।"),
                ["server"]     = ("Our server had a problem. Please try again in a minute.",
                                  "हमारे सर्वर में दिक्कत आई। एक मिनट बाद फिर से कोशिश करें।"),
                ["browser"]    = ("Your browser didn't open. Set a default browser in Windows, or use email and password.",
                                  "ब्राउज़र नहीं खुला। Windows में डिफ़ॉल्ट ब्राउज़र चुनें, या ईमेल और पासवर्ड से लॉग इन करें।"),
                ["offline"]    = ("No connection. Check your internet and try again.",
                                  "कनेक्शन नहीं है। इंटरनेट जाँचकर फिर कोशिश करें।"),
            };

        /// <summary>
        /// Returns the listed message for a known code and a generic one for anything else, so an
        /// unexpected code still shows text. For example, "wrong" gives the wrong email or password
        /// message, while an unlisted code such as "locked" gives the fallback.
        /// </summary>
        static string AuthText(string code) {
            return AuthErrors.TryGetValue(code, out var t) ? L.T(t.English, t.Hindi)
                : L.T("Something went wrong. Please try again.", "कुछ गड़बड़ हुई। फिर से कोशिश करें।");
        }

        /// <summary>
        /// The single column that every Render clears and refills. It is wrapped in the scroll
        /// viewer once, in the constructor, so only its children ever change.
        /// </summary>
        readonly StackPanel _col = Ui.Column(448);
        /// <summary>
        /// Route that Done navigates to after any successful sign-in, fixed in the constructor.
        /// </summary>
        readonly string _next;
        /// <summary>
        /// Mode and channel decide which fields, titles, button text and links EmailForm builds.
        /// Every mode-switch link also clears _code and _sent.
        /// </summary>
        string _mode = "login";           // login | signup | forgot
        string _by = "email";             // email | app
        /// <summary>
        /// Typed values kept across rebuilds by Field's TextChanged handlers. The password is not
        /// among them, so each rebuild leaves the password box empty.
        /// </summary>
        string _name = "", _email = "", _code = "";
        /// <summary>
        /// Becomes true once a reset code was sent, which moves the forgot-by-email form from the
        /// send step to the code-and-new-password step.
        /// </summary>
        bool _sent;
        /// <summary>
        /// While true, the main button is disabled and both new submits and resends are ignored.
        /// </summary>
        bool _busy;
        /// <summary>
        /// Seconds left before another reset code may be asked for. SendCode sets it to 60 and the
        /// timer lowers it to 0, never below.
        /// </summary>
        int _wait;
        string _googleError;                              // why the last Google attempt failed
        /// <summary>
        /// While non-null, Render shows the waiting panel instead of the email form. It is set just
        /// before a Google call and cleared as soon as that call returns.
        /// </summary>
        CancellationTokenSource _google;                  // lets you cancel the browser wait
        readonly DispatcherTimer _tick = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        /// <summary>
        /// Points at the label updater of the most recently built resend link; it is assigned only
        /// when that link is built.
        /// </summary>
        Action UpdateWait;                                // refreshes ONLY the countdown text

        /// <summary>
        /// A null or empty next falls back to the profile route.
        /// </summary>
        public LoginView(string next = null) {
            _next = string.IsNullOrEmpty(next) ? "/profile" : next;
            // Runs every second for the whole life of the view, not only during a countdown. A
            // tick with time left lowers _wait and relabels the resend link without a full Render,
            // so typed text and focus are untouched. Example: 60 becomes 59 one second after a
            // send, and the link reads "Send again in 59 s".
            _tick.Tick += (s, e) => {
                if (_wait > 0) { --_wait; UpdateWait?.Invoke(); }
            };
            _tick.Start();
            // Leaving the view stops the timer and cancels the token held by a pending Google
            // sign-in.
            Unloaded += (s, e) => { _tick.Stop(); _google?.Cancel(); };
            Content = Ui.Scroll(_col);
            Render();
        }

        /// <summary>
        /// Every success path ends here, handing the route chosen in the constructor to Nav.Go.
        /// </summary>
        void Done() { Nav.Go(_next); }

        TextBlock Center(TextBlock t) { t.TextAlignment = TextAlignment.Center; t.HorizontalAlignment = HorizontalAlignment.Center; return t; }

        /// <summary>
        /// Red framed message box shared by the Google error, ShowError and DevLogin.
        /// </summary>
        static Border ErrorBox(string text) => new Border {
            CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(2),
            BorderBrush = Ui.B("Red"), Background = Ui.B("RedSoft"),
            Padding = new Thickness(16, 12, 16, 12), Margin = new Thickness(0, 12, 0, 0),
            Child = Ui.Text(text, 14, FontWeights.Bold, "RedDark", true),
        };

        /// <summary>
        /// Rebuilds everything from the fields, so callers change state first and then call this.
        /// The Google error box sits above the buttons. While a Google attempt is pending, the
        /// method stops after the waiting panel, so the email form and _errorHost are not rebuilt.
        /// </summary>
        void Render() {
            _col.Children.Clear();
            _col.Margin = new Thickness(24, 48, 24, 56);

            // The image choice follows only the Google error state, not email errors.
            var pingu = Ui.Pingu(_googleError != null ? "sad" : "hug", 110);
            pingu.HorizontalAlignment = HorizontalAlignment.Center;
            _col.Children.Add(pingu);

            var heading = Center(Ui.Text(L.T("Save your progress", "अपनी प्रगति सेव करें"), 30, FontWeights.Black, "InkStrong", true));
            heading.Margin = new Thickness(0, 16, 0, 0);
            _col.Children.Add(heading);
            var sub = Center(Ui.Text(L.T("Sign in to keep your results on every device. Tests stay free with or without an account.",
                "हर डिवाइस पर रिज़ल्ट रखने के लिए साइन इन करें। अकाउंट हो या न हो, टेस्ट मुफ़्त ही रहेंगे।"), 15, FontWeights.SemiBold, "Muted", true));
            sub.Margin = new Thickness(0, 8, 0, 0);
            _col.Children.Add(sub);

            // An unlisted code shows the "server" message; for example, an error "timeout" would
            // read "Our server had a problem…".
            if (_googleError != null) {
                var t = GoogleErrors.TryGetValue(_googleError, out var e) ? L.T(e.English, e.Hindi)
                    : L.T(GoogleErrors["server"].English, GoogleErrors["server"].Hindi);
                _col.Children.Add(ErrorBox(t));
            }

            if (_google != null) { GoogleWaiting(); return; }   // waiting in your browser

            var google = new Button { Style = Ui.S("BtnSecondary"), Margin = new Thickness(0, 24, 0, 0), Padding = new Thickness(16, 12, 16, 12), HorizontalAlignment = HorizontalAlignment.Stretch };
            var content = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            content.Children.Add(new TextBlock { Text = "G", FontWeight = FontWeights.Black, FontSize = 18, Foreground = new SolidColorBrush(Color.FromRgb(0x42, 0x85, 0xF4)), Margin = new Thickness(0, 0, 10, 0), VerticalAlignment = VerticalAlignment.Center });
            content.Children.Add(new TextBlock { Text = L.T("Continue with Google", "Google से जारी रखें"), VerticalAlignment = VerticalAlignment.Center });
            google.Content = content;
            // Clears the old error and creates the token before Render, so the rebuild shows the
            // waiting panel. After the await, the token is dropped before rebuilding, so the
            // Google button and email form return.
            google.Click += async (s, e) => {
                _googleError = null;
                _google = new CancellationTokenSource();
                Render();
                var r = await Account.SignInWithGoogle(_google.Token);
                _google = null;
                if (r.Ok) { Done(); return; }
                _googleError = r.Error == "stopped" ? null : r.Error;   // stopping isn't an error to shout about
                Render();
            };
            _col.Children.Add(google);

            // Divider row: the two star-sized columns split the width left over by the auto-sized
            // middle column, so a line stretches on each side of the word.
            var orGrid = new Grid { Margin = new Thickness(0, 24, 0, 0) };
            orGrid.ColumnDefinitions.Add(new ColumnDefinition());
            orGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            orGrid.ColumnDefinitions.Add(new ColumnDefinition());
            orGrid.Children.Add(new Border { Height = 2, Background = Ui.B("Line"), VerticalAlignment = VerticalAlignment.Center });
            var or = Ui.Text(L.T("or", "या").ToUpperInvariant(), 12, FontWeights.Black, "Muted", false);
            or.Margin = new Thickness(12, 0, 12, 0);
            Grid.SetColumn(or, 1);
            orGrid.Children.Add(or);
            var r2 = new Border { Height = 2, Background = Ui.B("Line"), VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(r2, 2);
            orGrid.Children.Add(r2);
            _col.Children.Add(orGrid);

            _col.Children.Add(EmailForm());

            var priv = Center(Ui.Text(L.T("From Google we only read your name, email and profile photo. See our privacy policy.",
                "Google से हम सिर्फ़ आपका नाम, ईमेल और प्रोफ़ाइल फ़ोटो पढ़ते हैं। हमारी प्राइवेसी पॉलिसी देखें।"), 12, FontWeights.SemiBold, "Muted", true));
            priv.Margin = new Thickness(0, 24, 0, 0);
            priv.Cursor = Cursors.Hand;
            // Clicking the privacy note navigates to the privacy route.
            priv.MouseLeftButtonUp += (s, e) => Nav.Go("/privacy");
            _col.Children.Add(priv);
        }

        static TextBlock Label(string text) {
            var t = Ui.Text(text, 12, FontWeights.Black, "Muted", false);
            t.Margin = new Thickness(0, 0, 0, 6);
            return t;
        }

        /// <summary>
        /// Adds a label and a text box to into and sends every edit back through set; this is how
        /// typed values survive each Render. 254 is the default length, which callers lower, for
        /// example to 60 for the name and 6 for the code.
        /// </summary>
        TextBox Field(string label, string value, Action<string> set, StackPanel into) {
            into.Children.Add(Label(label));
            var box = new TextBox { Style = Ui.S("Field"), Text = value, MaxLength = 254 };
            box.TextChanged += (s, e) => set(box.Text);
            into.Children.Add(box);
            return box;
        }

        /// <summary>
        /// Builds the email part for the current mode. needsCode marks the first step of an email
        /// reset, where only the email box and a Send code button show, and the button calls
        /// SendCode instead of submitting. With the app channel, or once _sent is true, the code
        /// box and a new password field appear.
        /// </summary>
        UIElement EmailForm() {
            var panel = new StackPanel { Margin = new Thickness(0, 20, 0, 0) };
            var needsCode = _mode == "forgot" && _by == "email" && !_sent;

            var title = _mode == "login" ? L.T("Log in with email", "ईमेल से लॉग इन")
                      : _mode == "signup" ? L.T("Create an account", "नया अकाउंट बनाएँ")
                      : L.T("Reset your password", "पासवर्ड रीसेट करें");
            panel.Children.Add(Ui.Text(title, 18, FontWeights.Black, "InkStrong", true));

            if (_mode == "forgot") {
                var help = Ui.Text(
                    _by == "app" ? L.T("Type the code from the authenticator app you set up on your profile.", "प्रोफ़ाइल में सेट किए ऑथेंटिकेटर ऐप का कोड डालें।")
                    : _sent ? L.T("If this email has an account, a 6-digit code is on its way. It works for 10 minutes. Check Spam too.", "अगर इस ईमेल का अकाउंट है, तो 6 अंकों का कोड भेजा गया है। यह 10 मिनट चलेगा। स्पैम भी देखें।")
                    : L.T("We'll email you a 6-digit code.", "हम आपको ईमेल पर 6 अंकों का कोड भेजेंगे।"), 13, FontWeights.SemiBold, "Muted", true);
                help.Margin = new Thickness(0, 4, 0, 0);
                panel.Children.Add(help);
            }

            var form = new StackPanel { Margin = new Thickness(0, 12, 0, 0) };
            if (_mode == "signup") {
                var nameBox = Field(L.T("Your name", "आपका नाम"), _name, v => _name = v, form);
                nameBox.MaxLength = 60;
                nameBox.Margin = new Thickness(0, 0, 0, 14);
            }
            var emailBox = Field(L.T("Email", "ईमेल"), _email, v => _email = v, form);
            emailBox.Margin = new Thickness(0, 0, 0, 14);

            // The code box appears at once for app resets, and for email resets only after a code
            // was sent.
            if (_mode == "forgot" && !needsCode) {
                var codeBox = Field(_by == "app" ? L.T("Authenticator code", "ऑथेंटिकेटर कोड") : L.T("Code from the email", "ईमेल में आया कोड"),
                    _code, v => _code = v, form);
                codeBox.MaxLength = 6;
                // Typed input that is not all digits is rejected before it reaches the box, which
                // together with MaxLength keeps the code to at most six digits.
                codeBox.PreviewTextInput += (s, e) => e.Handled = !e.Text.All(char.IsDigit);
                codeBox.Margin = new Thickness(0, 0, 0, 14);
            }

            PasswordBox pass = null;
            // A fresh PasswordBox with nothing filled in is created on each build, so after a
            // failed attempt the password must be typed again.
            if (!needsCode) {
                form.Children.Add(Label(_mode == "forgot" ? L.T("New password", "नया पासवर्ड") : L.T("Password", "पासवर्ड")));
                pass = new PasswordBox { MaxLength = 200, FontSize = 15, Padding = new Thickness(12, 10, 12, 10), BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(2) };
                form.Children.Add(pass);
                // The length hint shows only for signup and reset, where a new password is chosen.
                if (_mode != "login") {
                    var rule = Ui.Text(L.T("At least 8 characters.", "कम से कम 8 अक्षर।"), 12, FontWeights.SemiBold, "Muted", true);
                    rule.Margin = new Thickness(0, 4, 0, 0);
                    form.Children.Add(rule);
                }
            }
            panel.Children.Add(form);

            // Empty panel between the form and the button; ShowError later fills it through
            // _errorHost.
            var errorHost = new StackPanel();
            panel.Children.Add(errorHost);

            // IsDefault lets Enter in any field trigger this button.
            var go = new Button { Style = Ui.S("BtnPrimary"), Margin = new Thickness(0, 16, 0, 0), HorizontalAlignment = HorizontalAlignment.Stretch, IsDefault = true };
            go.Content = _busy ? L.T("Please wait…", "कृपया रुकें…")
                       : needsCode ? L.T("Send code", "कोड भेजें")
                       : _mode == "login" ? L.T("Log in", "लॉग इन")
                       : _mode == "signup" ? L.T("Create account", "अकाउंट बनाएँ")
                       : L.T("Set new password", "नया पासवर्ड सेट करें");
            go.IsEnabled = !_busy;
            // needsCode and pass were captured when this form was built, so a click acts on the
            // state as drawn. Email and name are trimmed, while the code and password are sent as
            // typed; a reset also passes _by along with the code.
            go.Click += async (s, e) => {
                if (_busy) return;
                if (needsCode) { SendCode(); return; }
                var p = pass?.Password ?? "";
                _busy = true; go.IsEnabled = false; go.Content = L.T("Please wait…", "कृपया रुकें…");
                Answer<Me> r;
                if (_mode == "login") r = await Account.Login((_email ?? "").Trim(), p);
                else if (_mode == "signup") r = await Account.Signup((_name ?? "").Trim(), (_email ?? "").Trim(), p);
                else r = await Account.Reset((_email ?? "").Trim(), _code, p, _by);
                // _busy is cleared before Render so the rebuilt button is enabled again. ShowError
                // has to follow Render, because Render replaces the error panel.
                _busy = false;
                if (r.Ok) { Done(); return; }
                Render();   // keeps what you typed
                ShowError(r.Error);
            };
            panel.Children.Add(go);
            // Only read later, when ShowError runs after a rebuild, and by then it holds the panel
            // from that newer build.
            _errorHost = errorHost;

            var links = new WrapPanel { Margin = new Thickness(0, 12, 0, 0) };
            TextBlock Link(string text, Action click) {
                var t = Ui.Text(text, 14, FontWeights.Bold, "Blue", false);
                t.Cursor = Cursors.Hand;
                t.Margin = new Thickness(0, 0, 20, 6);
                t.MouseLeftButtonUp += (s, e) => click();
                return t;
            }
            if (_mode == "login") {
                // Switching mode resets the code and sent state, so a half-finished reset starts
                // over at the send step; name, email and _by are kept.
                links.Children.Add(Link(L.T("New here? Create an account", "नए हैं? अकाउंट बनाएँ"), () => { _mode = "signup"; _code = ""; _sent = false; Render(); }));
                links.Children.Add(Link(L.T("Forgot password?", "पासवर्ड भूल गए?"), () => { _mode = "forgot"; _code = ""; _sent = false; Render(); }));
            } else {
                links.Children.Add(Link(L.T("Back to log in", "लॉग इन पर वापस"), () => { _mode = "login"; _code = ""; _sent = false; Render(); }));
            }
            // The resend link exists only after an email code was sent. Its label reads the
            // countdown, and a click does nothing until _wait is 0 and no request is running.
            if (_mode == "forgot" && _by == "email" && _sent) {
                TextBlock again = null;
                Action UpdateLabel = () => again.Text = _wait > 0
                    ? L.T($"Send again in {_wait} s", $"{_wait} सेकंड में फिर भेजें")
                    : L.T("Send the code again", "कोड फिर भेजें");
                again = Link("", () => { if (_wait == 0 && !_busy) SendCode(); });
                UpdateLabel();
                // Hooks this label to the timer, so the countdown updates without a rebuild.
                UpdateWait = UpdateLabel;
                links.Children.Add(again);
            }
            // Flips the channel between app and email and clears the code but keeps _sent. So
            // switching back to email after a send goes straight to the code step.
            if (_mode == "forgot") {
                links.Children.Add(Link(_by == "app" ? L.T("Email me a code instead", "ईमेल पर कोड मँगाएँ") : L.T("Use my authenticator app", "ऑथेंटिकेटर ऐप से"),
                    () => { _by = _by == "app" ? "email" : "app"; _code = ""; Render(); }));
            }
            panel.Children.Add(links);

            return panel;
        }

        /// <summary>
        /// Set by each EmailForm run; null until the first form is built.
        /// </summary>
        StackPanel _errorHost;

        /// <summary>
        /// Replaces any earlier message in the current error panel with the text for err. Nothing
        /// happens if the column is empty or no form has been built yet.
        /// </summary>
        void ShowError(string err) {
            if (_col.Children.Count > 0) {
                var host = _errorHost;
                if (host != null) {
                    host.Children.Clear();
                    host.Children.Add(ErrorBox(AuthText(err)));
                }
            }
        }

        /// <summary>
        /// Sends a reset code to the trimmed email; the Render before the await shows the disabled
        /// "Please wait…" button. A failure keeps the send step and shows the mapped error. Success
        /// sets _sent and a 60-second wait, so the rebuild shows the code and new password fields
        /// and a resend link counting down from 60.
        /// </summary>
        async void SendCode() {
            _busy = true;
            Render();
            var r = await Services.Api.SendResetCode((_email ?? "").Trim());
            _busy = false;
            if (!r.Ok) { Render(); ShowError(r.Error); return; }
            _sent = true; _wait = 60;
            Render();
        }

        /// <summary>
        /// Starts a Google sign-in like the button but does not clear _googleError first or treat
        /// "stopped" specially. Any failure code is kept, and an unlisted one shows the server
        /// message.
        /// </summary>
        public async void DevGoogle() {
            _google = new CancellationTokenSource();
            Render();
            var r = await Account.SignInWithGoogle(_google.Token);
            _google = null;
            if (r.Ok) Done();
            else { _googleError = r.Error; Render(); }
        }

        /// <summary>
        /// Drawn in place of the email form while _google is set. Cancel cancels that token, and
        /// the awaiting handler then processes whatever result the sign-in call returns.
        /// </summary>
        void GoogleWaiting() {
            var waiting = new StackPanel { Margin = new Thickness(0, 24, 0, 0) };
            waiting.Children.Add(Center(Ui.Text("⏳  " + L.T("Finish signing in in your browser…", "अपने ब्राउज़र में साइन इन पूरा करें…"), 16, FontWeights.Black, "InkStrong", true)));
            waiting.Children.Add(Center(Ui.Text(L.T("Pick your Google account there. This window updates by itself.", "वहाँ अपना Google अकाउंट चुनें। यह विंडो अपने आप आगे बढ़ेगी।"), 13, FontWeights.SemiBold, "Muted", true)));
            var cancel = Ui.Button(L.T("Cancel", "रद्द करें"), "BtnSecondary", (s, e) => _google?.Cancel());
            cancel.HorizontalAlignment = HorizontalAlignment.Center;
            cancel.Margin = new Thickness(0, 12, 0, 0);
            waiting.Children.Add(cancel);

            _col.Children.Add(new Border {
                CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(2),
                BorderBrush = Ui.B("Line"), Background = Ui.B("Surface2"),
                Padding = new Thickness(20), Margin = new Thickness(0, 24, 0, 0),
                Child = waiting,
            });
        }

        /// <summary>
        /// Logs in with the values exactly as given, without trimming or setting _busy. On failure
        /// it rebuilds and adds the error box straight to the new panel instead of going through
        /// ShowError.
        /// </summary>
        public async void DevLogin(string email, string password) {
            var r = await Account.Login(email, password);
            if (r.Ok) Done(); else { Render(); _errorHost?.Children.Add(ErrorBox(AuthText(r.Error))); }
        }
    }
}
