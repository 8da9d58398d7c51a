using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GT.Core.Api;
using Newtonsoft.Json;

namespace GT.Windows
{
    /// <summary>
    /// The signed-in candidate. Kept in memory and mirrored to a small file so the next launch can
    /// restore the session without another sign-in.
    /// </summary>
    public static class Account
    {
        private static readonly string SessionFile = Path.Combine(Services.DataDir, "session.dat");
        private static readonly string MeFile = Path.Combine(Services.DataDir, "me.json");
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("GovernmentTyping.session.v1");

        public static Me Me { get; private set; }
        public static bool SignedIn => Me != null;
        public static event Action Changed;

        /// <summary>
        /// The session token is the credential, so it is stored with the OS rather than as plain
        /// text: "stolen my laptop" shouldn't have to mean also being logged in.
        /// </summary>
        private static void Set(Me me)
        {
            // Memory is updated first, so the session still works for this run even when a disk or
            // crypto failure below is swallowed.
            Me = me;
            try
            {
                if (me == null)
                {
                    File.Delete(MeFile);
                    File.Delete(SessionFile);
                }
                else
                {
                    Directory.CreateDirectory(Services.DataDir);
                    File.WriteAllText(MeFile, JsonConvert.SerializeObject(me));
                    var token = Services.Api.SessionToken;
                    // With no token, any earlier session file is left as it is.
                    if (token != null)
                        File.WriteAllBytes(SessionFile,
                            System.Security.Cryptography.ProtectedData.Protect(
                                Encoding.UTF8.GetBytes(token), Entropy,
                                System.Security.Cryptography.DataProtectionScope.CurrentUser));
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            catch (System.Security.Cryptography.CryptographicException) { }

            // A null Me or any other language code leaves the saved preference unchanged.
            if (me?.Language is "hi" or "en")
            {
                Store.Prefs.Lang = me.Language;   // the site is the source of truth for the language
                Store.SavePrefs();
            }
            // Raised after every Set, including sign-out and failed persistence.
            Changed?.Invoke();
        }

        /// <summary>Restore a saved session. Runs once at startup.</summary>
        public static async Task Load()
        {
            try
            {
                // With no saved session, Load neither raises Changed nor calls Refresh.
                if (!File.Exists(SessionFile)) return;
                var token = Encoding.UTF8.GetString(
                    System.Security.Cryptography.ProtectedData.Unprotect(
                        File.ReadAllBytes(SessionFile), Entropy,
                        System.Security.Cryptography.DataProtectionScope.CurrentUser));
                Services.Api.SessionToken = token;
                // The cached profile is shown at once and replaced by Refresh. If me.json is
                // missing, Me stays null until Refresh answers.
                if (File.Exists(MeFile))
                    Me = JsonConvert.DeserializeObject<Me>(File.ReadAllText(MeFile));
            }
            catch (Exception) { return; }      // a corrupt or other-user file just means signed-out

            Changed?.Invoke();
            await Refresh();
        }

        /// <summary>Re-ask the site who this is — a token can be revoked, or an edit made elsewhere.</summary>
        public static async Task Refresh()
        {
            if (Services.Api.SessionToken == null) return;
            var (me, status) = await Services.Api.GetMe();
            // Any other outcome, such as a network failure or a server error, keeps the token and
            // the cached profile, so an offline start stays signed in. Only 401 signs out.
            if (status == 200 && me != null) Set(me);
            else if (status == 401) { Services.Api.SessionToken = null; Set(null); }
        }

        // Sign-in/up answer with a Me too; on success we push what is queued now instead of
        // waiting for the uploader's timer.
        private static Answer<Me> Done(Answer<Me> a)
        {
            // A failed answer leaves the current session and the upload queue untouched.
            if (a.Ok) { Set(a.Value); Uploader.Flush(); }
            return a;
        }
        public static async Task<Answer<Me>> Login(string email, string password) =>
            Done(await Services.Api.PasswordLogin(email, password));
        public static async Task<Answer<Me>> Signup(string name, string email, string password) =>
            Done(await Services.Api.PasswordSignup(name, email, password));
        public static async Task<Answer<Me>> Reset(string email, string code, string password, string by) =>
            Done(await Services.Api.PasswordReset(email, code, password, by));

        /// <summary>Edit the profile: send only the fields that changed. Returns the new profile.</summary>
        public static async Task<Answer<Me>> Patch(object fields)
        {
            var r = await Services.Api.PatchMe(fields);
            if (r.Ok) Set(r.Value);
            return r;
        }

        /// <summary>End the session on this device only.</summary>
        public static async Task<bool> Logout()
        {
            if (!await Services.Api.Logout()) return false;   // couldn't tell the site — stay signed in here
            Set(null);
            return true;
        }
        /// <summary>End every session for the account, including the copy on the site itself.</summary>
        public static async Task<bool> LogoutEverywhere()
        {
            if (!await Services.Api.LogoutEverywhere()) return false;
            Set(null);
            return true;
        }

        /// <summary>
        /// One-pass sign-in, same as the site: open the existing /api/auth/google route, let the
        /// user pick an account, and get a session token back. Below that, the plumbing is just an
        /// HTTP listener catching the redirect.
        ///
        /// We start the listener BEFORE opening the browser, and stop it when this attempt ends,
        /// so a later attempt can claim its own prefix.
        /// </summary>
        public static async Task<Answer<Me>> SignInWithGoogle(CancellationToken stop)
        {
            // Only the challenge goes out in the browser URL. The verifier stays in memory and is
            // sent only with the code in GoogleAppExchange.
            var (verifier, challenge) = GtApi.NewPkce();
            // Port 0 lets the OS pick an unused loopback port. The probe is closed again so
            // HttpListener can bind that same number.
            var port = FreePort();

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            try { listener.Start(); }
            catch (HttpListenerException) { return new Answer<Me> { Error = "server" }; }

            try
            {
                // Google rejects embedded browsers (403, "this browser may not be secure"), so the
                // flow must run in the user's default browser — never a WebView2.
                var start = Services.Api.GoogleAppStartUrl(port, challenge);
                if (Environment.GetEnvironmentVariable("GT_DEV_NO_BROWSER") == "1")
                {
                    // Hermetic dev/CI: never spawn a real browser; drive the loopback listener
                    // directly as if the real site had redirected back. Async + suppress-exceptions
                    // so no background I/O faults can tear down the dev process.
                    Task.Run(async () =>
                    {
                        // Nothing awaits this task; failures are dropped and show up only as the
                        // five-minute expiry.
                        try { using var h = new System.Net.Http.HttpClient(); await h.GetAsync(start); }
                        catch (Exception) { }
                    });
                }
                else
                {
                    try { Process.Start(new ProcessStartInfo(start) { UseShellExecute = true }); }
                    catch (Exception) { return new Answer<Me> { Error = "browser" }; }
                }

                using var timeout = CancellationTokenSource.CreateLinkedTokenSource(stop);
                // The linked source fires on either the caller's stop or the time limit, so the
                // error below checks stop itself to tell "stopped" from "expired".
                timeout.CancelAfter(TimeSpan.FromMinutes(5));

                // Keep accepting until the REDIRECT arrives. Browsers opportunistically open sockets
                // (preconnect and the like) that land as GETs on this port — taking the first hit as
                // the redirect fails a sign-in that actually worked. The redirect is the one request
                // with a code or error on it.
                HttpListenerContext ctx;
                string code, error;
                while (true)
                {
                    var wait = listener.GetContextAsync();
                    // Task.Delay(-1) never finishes by itself; it only ends, as cancelled, when
                    // the caller's token or the five-minute limit fires. The GetContextAsync left
                    // pending is ended by listener.Stop in the finally block.
                    var first = await Task.WhenAny(wait, Task.Delay(-1, timeout.Token));
                    if (first != wait)
                        return new Answer<Me>
                        {
                            Error = stop.IsCancellationRequested ? "stopped" : "expired"
                        };
                    ctx = await wait;
                    var q = ctx.Request.QueryString;
                    code = q["code"];
                    error = q["error"];
                    // A request with both code and error counts as an error, since error is
                    // checked first below.
                    if (code != null || error != null) break;   // the actual redirect
                    // Stray probes get an empty 404 and never end the loop.
                    Answer(ctx, 404, "", "");                    // a stray probe; keep listening
                }
                if (error != null)
                {
                    Answer(ctx, 200,
                        L.T("Sign-in didn't finish", "साइन इन पूरा नहीं हुआ"),
                        L.T("Go back to the Government Typing app and try again.", "Government Typing ऐप पर वापस जाकर फिर कोशिश करें।"));
                    return new Answer<Me> { Error = error };         // they clicked away
                }

                var result = await Services.Api.GoogleAppExchange(code, verifier);
                if (result.Ok)
                {
                    Answer(ctx, 200,
                        L.T("You're signed in", "आप साइन इन हो गए"),
                        L.T("Close this tab and go back to the Government Typing app.", "यह टैब बंद करके Government Typing ऐप पर वापस जाएँ।"));
                    Set(result.Value);
                    Uploader.Flush();   // don't leave a finished exam waiting for the next timer tick
                }
                else
                {
                    Answer(ctx, 200,
                        L.T("Sign-in didn't finish", "साइन इन पूरा नहीं हुआ"),
                        L.T("Go back to the Government Typing app and try again.", "Government Typing ऐप पर वापस जाकर फिर कोशिश करें।"));
                }
                return result;
            }
            finally { try { listener.Stop(); listener.Close(); } catch (Exception) { } }
        }

        private static void Answer(HttpListenerContext ctx, int status, string title, string text)
        {
            try
            {
                // Only 200 gets the page. Title and text are HTML-encoded because they are put
                // straight into markup. DonePage goes through string.Format, so any literal brace
                // added to it must be doubled.
                var body = status == 200
                    ? string.Format(DonePage, WebUtility.HtmlEncode(title), WebUtility.HtmlEncode(text))
                    : "";
                var bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "text/html; charset=utf-8";
                // The length is in UTF-8 bytes, not characters: each Devanagari letter in the
                // Hindi text takes 3 bytes.
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private const string DonePage =
"<!doctype html><meta charset=utf-8><title>Government Typing</title>" +
"<body style=\"font-family:Segoe UI,Arial,sans-serif;text-align:center;padding:64px 16px;color:#1e293b\">" +
"<h1 style=\"color:#1c6fb0\">{0}</h1><p style=\"font-size:18px\">{1}</p></body>";

        /// <summary>Name printed in the top-right of the screen preview.</summary>
        public static string CandidateName =>
            !string.IsNullOrWhiteSpace(Me?.Name) ? Me.Name.ToUpperInvariant() : "GUEST";
    }
}
