using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Threading;
using GT.Core.Update;

namespace GT.Windows
{
    /// <summary>
    /// Checks the published manifest, verifies the downloaded installer, and runs it on request.
    /// Store installs never run this — Microsoft owns their updates.
    /// </summary>
    public static class Updater
    {
        static readonly string ManifestUrl = Environment.GetEnvironmentVariable("GT_UPDATE_URL")
            ?? "https://updates.example/govttyping/update/windows.json";
        static readonly string Allowed = Environment.GetEnvironmentVariable("GT_UPDATE_HOST") ?? "updates.example";
        static readonly string Dir = Path.Combine(Services.DataDir, "updates");
        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromMinutes(15) };

        public enum State { Idle, Checking, UpToDate, Downloading, Ready, Failed }
        public static State Now { get; private set; }
        public static UpdateManifest Latest { get; private set; }
        public static string SetupPath { get; private set; }
        public static event Action Changed;

        /// <summary>"2.1.4.0" reads oddly; this is the human form.</summary>
        public static Version Running
        {
            // Build is -1 when the assembly version has only two parts; clamping keeps it at 0.
            get { var a = Assembly.GetExecutingAssembly().GetName().Version; return new Version(a.Major, a.Minor, Math.Max(0, a.Build), 0); }
        }
        public static string RunningText => $"{Running.Major}.{Running.Minor}.{Running.Build}";
        public static bool FromStore =>
            AppDomain.CurrentDomain.BaseDirectory.IndexOf("\\WindowsApps\\", StringComparison.OrdinalIgnoreCase) >= 0;

        static DispatcherTimer _timer;

        public static void Start()
        {
            // Calling Start again is a no-op.
            if (_timer != null || FromStore) return;
            // First check quick, then about six-hourly. A check is one small file: this is a typing
            // test a student uses for ten minutes a week, not software that needs to react to
            // anything. (An env var only ever shortens it, for the local harness.)
            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(Environment.GetEnvironmentVariable("GT_UPDATE_URL") != null ? 2 : 20) };
            // Only the first tick uses the short interval.
            _timer.Tick += async (s, e) => { _timer.Interval = TimeSpan.FromHours(6); await Check(); };
            _timer.Start();
            CleanOld(); // keep only the installer that is applying next
        }

        static void Set(State s) { Now = s; Changed?.Invoke(); }

        /// <summary>Idempotent; safe from a button as well as the clock.</summary>
        public static async Task Check()
        {
            // Ready also blocks, so once an installer is staged no further check replaces it until
            // Install runs.
            if (Now == State.Checking || Now == State.Downloading || Now == State.Ready) return;
            Set(State.Checking);
            try
            {
                // The query changes once per minute (ticks divided by ticks-per-minute), so a
                // cache can serve the same manifest for at most a minute.
                var json = await Http.GetStringAsync(ManifestUrl + (ManifestUrl.Contains("?") ? "&" : "?") + "t=" + (DateTime.UtcNow.Ticks / TimeSpan.TicksPerMinute));
                var m = UpdateManifest.Parse(json);
                if (m == null || !m.IsUpdateFor(Running, Allowed)) { Set(State.UpToDate); return; }
                Latest = m;
                Directory.CreateDirectory(Dir);
                var file = Path.Combine(Dir, "GovernmentTyping-Setup-" + m.Version + ".exe");
                if (!m.Matches(file))
                {
                    Set(State.Downloading);
                    var part = file + ".part";
                    using (var res = await Http.GetAsync(m.Url, HttpCompletionOption.ResponseHeadersRead))
                    {
                        res.EnsureSuccessStatusCode();
                        using (var src = await res.Content.ReadAsStreamAsync())
                        using (var dst = File.Create(part)) await src.CopyToAsync(dst);
                    }
                    // The download is the dangerous part — verify BEFORE anything runs it.
                    if (!m.Matches(part)) { File.Delete(part); Set(State.Failed); return; }
                    // File.Move fails when the target exists, so a stale copy that did not match
                    // is removed first.
                    if (File.Exists(file)) File.Delete(file);
                    File.Move(part, file);
                }
                SetupPath = file;
                Set(State.Ready);
                // --update-auto: the harness can ask for a straight install (no UI to click).
                if (Array.IndexOf(Environment.GetCommandLineArgs(), "--update-auto") > 0) Install();
            }
            catch (Exception) { Set(State.Failed); } // retry next tick; never surface an error box
        }

        /// <summary>Re-verify first, then run the installer silently and close the app.</summary>
        public static void Install()
        {
            // The file is verified again because it sat on disk between download and install.
            if (Now != State.Ready || SetupPath == null || !Latest.Matches(SetupPath)) { Set(State.Failed); return; }
            try
            {
                Process.Start(new ProcessStartInfo(SetupPath, "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART /UPDATE=1") { UseShellExecute = true });
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception) { Set(State.Failed); }
        }

        static void CleanOld()
        {
            try
            {
                if (!Directory.Exists(Dir)) return;
                foreach (var f in Directory.GetFiles(Dir))
                {
                    // Both "Setup-2.1.5.exe" and a leftover "Setup-2.1.5.exe.part" reduce to
                    // "Setup-2.1.5" here, so partial downloads are judged by the same version
                    // rule.
                    var name = Path.GetFileNameWithoutExtension(f).Replace(".exe", "");
                    var v = UpdateManifest.ParseVersion(name.Substring(name.LastIndexOf('-') + 1));
                    // Files with no readable version, or not newer than the running build, are
                    // deleted; a newer installer still waiting to apply is kept.
                    if (v == null || v <= Running) File.Delete(f);
                }
            }
            catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
