/*
 * Generates and plays the arcade game's audio, and supplies small drawing helpers for its views.
 * Sound effects and a tempo-driven music loop are synthesized into float arrays, cached by
 * parameter key, and queued as voices at absolute sample positions. A background thread started by
 * Unlock keeps asking Fill to mix the voices due in the next 1024-sample window, advance the
 * shared _now cursor, run the live callback and limit the mix to 16-bit PCM for winmm. Gate guards
 * the voice list, the cursor and the music state that caller threads and the feeder thread share.
 * Palette, Fx, ArcadeText, DrawField and ArcadeOutcome read theme colours, animate short-lived
 * effects, cache outlined text geometry, forward rendering to a delegate and carry a round's
 * figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using GT.Core.Games;
using GT.Core.Text;

namespace GT.Windows.Views.Games
{
    // ============================================================ ArcadeAudio.cs
    // Synthesis as PCM, mixing, and a 44.1k/16-bit output stream.  A dedicated
    // feeder thread writes four ~23 ms buffers and refills whichever has come
    // back.  Buffers are rendered up to a shared `now` cursor; the music keeps
    // a quarter second of schedule ahead of it.
    // ============================================================
    /// <summary>All sound. Unlocked at game launch; see module header.</summary>
    public static class ArcadeAudio
    {
        /// <summary>
        /// All timing is counted in samples at this rate, and delays in seconds are multiplied by
        /// it: 0.075 s becomes (long)3307.5 = 3307 samples.
        /// </summary>
        private const int Rate = 44100;
        /// <summary>
        /// Besides sizing each device buffer, this is the lead that Add gives new voices, so they
        /// start one buffer past the cursor.
        /// </summary>
        private const int BufSamples = 1024;   // ~23 ms
        /// <summary>
        /// With four buffers queued, up to about 93 ms of audio is with the driver at once.
        /// </summary>
        private const int Buffers = 4;

        /// <summary>White noise for the clicks. Null until unlocked.</summary>
        private static float[] _noise;

        /// <summary>
        /// Guards Voices, _now, _beat, _nextAt and _live, which both caller threads and the feeder
        /// thread touch.
        /// </summary>
        private static readonly object Gate = new object();
        /// <summary>
        /// A non-null _thread means Unlock has run; _failed is set when the device cannot be opened
        /// or the feeder throws, and after that Unlock and Sfx do nothing.
        /// </summary>
        private static Thread _thread;
        private static bool _failed;

        /// <summary>
        /// Only Fill advances this, so it is the clock for every voice start and for the music
        /// lookahead.
        /// </summary>
        private static long _now;                                  // samples rendered
        /// <summary>
        /// Data plays from the absolute sample Start; Music voices mix at half gain and are the
        /// only ones Halt removes.
        /// </summary>
        private class Voice { public float[] Data; public long Start; public bool Music; }
        private static readonly List<Voice> Voices = new List<Voice>();
        /// <summary>
        /// Rendered waveforms keyed by all their parameters, so a repeated effect reuses one array;
        /// nothing in this class removes entries.
        /// </summary>
        private static readonly Dictionary<string, float[]> Cache = new Dictionary<string, float[]>();
        private static readonly Random Rnd = new Random();
        /// <summary>
        /// Frequencies in Hz, stepped through one per eighth note; the first entry, halved, is also
        /// the bass note.
        /// </summary>
        private static readonly int[] Arp = { 262, 311, 392, 466, 392, 311, 392, 523 };

        // ---- music: keep a quarter second scheduled; the mixer refills --------
        private static Func<double> _wantPace;                     // start once the thread exists
        /// <summary>
        /// Non-null while music runs. It is volatile so the feeder thread sees changes made on
        /// other threads, while _wantPace keeps the last request so SetOn(true) can restart it.
        /// </summary>
        private static volatile Func<double> _pace;
        /// <summary>
        /// _beat counts eighths since StartMusic; _nextAt is the absolute sample of the next eighth
        /// not yet scheduled.
        /// </summary>
        private static int _beat; private static long _nextAt;

        // ---- limiter --------------------------------------------------
        // One-pole peak follower (3 ms attack, 250 ms release) feeding a tanh.
        private static double _env;

        // ---- live channel --------------------------------------------
        private static Action<float[], int> _live;

        // ============================================================ output
        // Talks to winmm directly: four buffers cycled on a dedicated feeder
        // thread, refilled from the mixer as they come back.
        [DllImport("winmm.dll")] private static extern int waveOutOpen(out IntPtr h, int dev, ref WaveFormat fmt, IntPtr cb, IntPtr inst, int flags);
        /// <summary>
        /// Both calls take the address of a header in unmanaged memory, so the header has to stay
        /// at a fixed location while the driver owns it.
        /// </summary>
        [DllImport("winmm.dll")] private static extern int waveOutPrepareHeader(IntPtr h, IntPtr hdr, int size);
        [DllImport("winmm.dll")] private static extern int waveOutWrite(IntPtr h, IntPtr hdr, int size);
        /// <summary>
        /// Sequential layout matches the WAVEFORMATEX struct that winmm reads; Run fills it in for
        /// 16-bit mono PCM.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WaveFormat { public short wFormatTag, nChannels; public int nSamplesPerSec, nAvgBytesPerSec; public short nBlockAlign, wBitsPerSample, cbSize; }
        /// <summary>
        /// Matches WAVEHDR; the lowest bit of dwFlags is the done flag that the feeder polls.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WaveHdr { public IntPtr lpData; public int dwBufferLength, dwBytesRecorded; public IntPtr dwUser; public int dwFlags, dwLoops; public IntPtr lpNext, reserved; }

        /// <summary>
        /// Only a stored false turns sound off.
        /// </summary>
        public static bool On() => Store.GetGamePrefs().Sfx != false;
        public static void SetOn(bool on)
        {
            // The choice is saved first. Turning off halts the music but keeps _wantPace, so
            // turning on again restarts the last requested music.
            Store.SaveGamePrefs(p => p.Sfx = on);
            if (!on) Halt(); else if (_wantPace != null) StartMusic(_wantPace);
        }

        /// <summary>
        /// Call once from game launch: builds the noise table and starts the
        /// feeder thread, which opens the device.
        /// </summary>
        public static void Unlock()
        {
            // A second call, or a call after the device failed, does nothing.
            if (_thread != null || _failed) return;
            // Click reads this table modulo its 8820 samples, so a click of any length works; it
            // is filled before _thread is set, and Sfx checks _thread, so it exists before any
            // click renders.
            _noise = new float[Rate / 5];                         // 0.2 s white, looped
            for (int i = 0; i < _noise.Length; i++) _noise[i] = (float)(Rnd.NextDouble() * 2 - 1);
            // As a background thread it does not keep the process alive; AboveNormal priority gets
            // it scheduled ahead of normal threads so the buffers are refilled in time.
            _thread = new Thread(Run) { IsBackground = true, Name = "arcade-audio", Priority = ThreadPriority.AboveNormal };
            _thread.Start();
        }

        // ============================================================ synthesis
        private static float[] Note(double freq, double dur, string type, double vol, double? slideTo = null)
        {
            // A silent 20 ms tail is rendered past dur. For example, dur 0.12 gives 0.14 × 44100 =
            // 6174 samples.
            int n = (int)((dur + 0.02) * Rate);
            var s = new float[n];
            double phase = 0;
            for (int i = 0; i < n; i++)
            {
                double t = i / (double)Rate;
                double f = freq;
                // The pitch glides exponentially from freq to slideTo over dur and then holds,
                // because r stops at 1. Halfway through a 560→1100 Hz slide it is
                // 560·(1100/560)^0.5 ≈ 785 Hz.
                if (slideTo != null) { double r = Math.Min(1, t / dur); f = freq * Math.Pow(slideTo.Value / freq, r); }
                // Phase is kept in cycles and wrapped to [0,1), so the waveform stays continuous
                // while the frequency changes.
                phase += f / Rate; phase -= Math.Floor(phase);
                double w;
                // Any type name not listed falls through to sine.
                switch (type)
                {
                    case "triangle": w = 1 - 4 * Math.Abs(phase - 0.5); break;
                    case "square": w = phase < 0.5 ? 1 : -1; break;
                    case "sawtooth": w = 2 * phase - 1; break;
                    default: w = Math.Sin(2 * Math.PI * phase); break;
                }
                // Rises exponentially from 0.0001 to vol over the first 8 ms, decays exponentially
                // back to 0.0001 by dur, then stays silent. The Max keeps the decay span at least
                // 1 ms, and vol is expected above zero, as every caller passes.
                double a = t < 0.008 ? 0.0001 * Math.Pow(vol / 0.0001, t / 0.008)
                         : t < dur    ? vol * Math.Pow(0.0001 / vol, (t - 0.008) / Math.Max(0.001, dur - 0.008))
                         : 0;
                s[i] = (float)(w * a);
            }
            return s;
        }

        /// <summary>
        /// Band-pass filters the looped noise table and applies an exponential decay from vol to
        /// 0.0001 over dur, with the same 20 ms silent tail as Note.
        /// </summary>
        private static float[] Click(double vol, double dur, double freq)
        {                      // band-pass biquad over the noise, Q = 0.9
            int n = (int)((dur + 0.02) * Rate);
            var s = new float[n];
            // The centre frequency is capped at 0.45 × Rate = 19845 Hz, below the Nyquist limit;
            // the 6000 Hz hat is well under this cap.
            double w0 = 2 * Math.PI * Math.Min(freq, 0.45 * Rate) / Rate;
            double alpha = Math.Sin(w0) / 1.8;    // 2·Q
            double a0 = 1 + alpha;
            // These are constant-gain band-pass coefficients normalised by a0. The b1 term is zero
            // in this form, so x1 only carries the history into x2.
            double b0 = alpha / a0, b2 = -alpha / a0, a1 = -2 * Math.Cos(w0) / a0, a2 = (1 - alpha) / a0;
            double x1 = 0, x2 = 0, y1 = 0, y2 = 0;
            for (int i = 0; i < n; i++)
            {
                double x = _noise[i % _noise.Length];
                double y = b0 * x + b2 * x2 - a1 * y1 - a2 * y2;
                x2 = x1; x1 = x; y2 = y1; y1 = y;
                double t = i / (double)Rate;
                double a = t < dur ? vol * Math.Pow(0.0001 / vol, t / dur) : 0;
                s[i] = (float)(y * a);
            }
            return s;
        }

        /// <summary>
        /// Without at, a voice starts one buffer past the cursor, plus delay; music passes its
        /// exact beat sample in at. The start is computed under Gate, so _now cannot advance
        /// between reading it and inserting the voice.
        /// </summary>
        private static void Add(float[] data, double delay, bool music = false, long? at = null)
        {
            lock (Gate)
                Voices.Add(new Voice { Data = data, Start = (at ?? _now + BufSamples) + (long)(delay * Rate), Music = music });
        }

        private static float[] Cached(string key, Func<float[]> make)
        {
            // Locked on Cache because Sfx callers and the feeder's Schedule both fill it; make
            // runs under the lock, once per key.
            lock (Cache) { if (!Cache.TryGetValue(key, out var b)) Cache[key] = b = make(); return b; }
        }
        /// <summary>
        /// The key holds every parameter, with an empty prefix at every call site, so pitches
        /// shifted by step get their own entries.
        /// </summary>
        private static void N(string key, double freq, double dur, string type, double vol,
            double delay = 0, double? slideTo = null)
            => Add(Cached($"n{key}/{freq}/{dur}/{type}/{vol}/{slideTo}", () => Note(freq, dur, type, vol, slideTo)), delay);
        /// <summary>
        /// The noise table is fixed after Unlock, so equal keys always yield the same audio.
        /// </summary>
        private static void C(double vol, double dur, double freq, double delay = 0)
            => Add(Cached($"c{vol}/{dur}/{freq}", () => Click(vol, dur, freq)), delay);

        // ============================================================ SFX
        /// <summary>
        /// Plays a sound effect.  The pitched effects rise one semitone per step,
        /// capped at 14 steps.
        /// </summary>
        public static void Sfx(string kind, int step = 0)
        {
            // Ignored silently when sound is off, before Unlock, or after the device has failed.
            if (!On() || _thread == null || _failed) return;
            // The semitone factor is 2^(step/12), with step capped at 14: step 12 doubles the
            // pitch, step 14 gives ≈2.24, and a negative step lowers it.
            var up = Math.Pow(2, Math.Min(step, 14) / 12.0);

            // A kind not listed plays nothing; only pop and clear use the up factor.
            switch (kind)
            {
                case "pop":   N("", 560 * up, .12, "sine", .30, 0, 1100 * up); N("", 1120 * up, .06, "triangle", .10); C(.22, .05, 2600); break;
                case "lock":  N("", 700, .07, "triangle", .16); break;
                case "clear": N("", 523 * up, .14, "triangle", .28); N("", 784 * up, .18, "triangle", .28, .07); N("", 1047 * up, .20, "sine", .18, .14); C(.18, .06, 3000); break;
                case "land":  N("", 120, .16, "square", .16, 0, 60); C(.20, .09, 400); break;
                case "wrong": N("", 180, .16, "sawtooth", .14, 0, 110); break;
                case "miss":  N("", 320, .34, "sawtooth", .24, 0, 90); C(.20, .20, 500); break;
                case "level":
                {
                    var notes = new[] { 523, 659, 784, 1047, 1319 };
                    for (int i = 0; i < notes.Length; i++)
                    {
                        // Five notes 75 ms apart, each with a quiet sine one octave higher.
                        N("", notes[i], .18, "triangle", .28, i * .075);
                        N("", notes[i] * 2, .10, "sine", .08, i * .075);
                    }
                    break;
                }
                case "over":
                {
                    var notes = new[] { 392, 330, 262, 196 };
                    for (int i = 0; i < notes.Length; i++)
                    { N("", notes[i], .34, "triangle", .30, i * .18); N("", notes[i] / 2.0, .34, "sine", .20, i * .18); }
                    break;
                }
                case "tick":  N("", 440, .12, "sine", .22); break;
                case "go":    N("", 880, .3, "sine", .3); N("", 1320, .3, "triangle", .12); break;
            }
        }

        // ============================================================ music
        public static void StartMusic(Func<double> pace)
        {
            // _wantPace is stored even when music cannot start yet. A second call while music runs
            // only updates _wantPace and keeps the current pace function.
            _wantPace = pace;
            if (_thread == null || !On() || _pace != null) return;
            // The first eighth lands 4410 samples past the next buffer's end; _beat is reset so
            // the pattern opens on a kick plus bass.
            lock (Gate) { _beat = 0; _nextAt = _now + BufSamples + Rate / 10; }
            // Published only after the beat state is reset under Gate, so Schedule never starts
            // from stale values.
            _pace = pace;
        }
        private static void Halt()
        {
            // Clearing _pace stops Schedule adding beats. Music voices already sounding (Start ≤
            // _now) play out, and queued ones are dropped.
            _pace = null;
            lock (Gate) Voices.RemoveAll(v => v.Music && v.Start > _now);
        }
        /// <summary>
        /// Also forgets the request, so SetOn(true) will not restart it.
        /// </summary>
        public static void StopMusic() { _wantPace = null; Halt(); }

        private static void Schedule()
        {
            // Runs inside Fill under Gate, so _now, _beat and _nextAt are stable here.
            var pace = _pace; if (pace == null) return;
            // Schedules eighths until 11025 samples (0.25 s) past the cursor, calling pace once
            // per eighth.
            while (_nextAt < _now + Rate / 4)   // ~0.25 s ahead
            {
                // Pace is clamped to 0..1, and an exception from it counts as 0.
                double p; try { p = Math.Max(0, Math.Min(1, pace())); } catch { p = 0; }
                // Tempo rises linearly from 110 to 170 BPM with pace, and an eighth is half a
                // beat. At p = 0.5 that is 140 BPM and 0.214 s (9450 samples); at p = 0 it is
                // 0.273 s.
                double step = 60.0 / (110 + 60 * p) / 2;   // eighths
                long t = _nextAt;
                // A kick falls on every fourth eighth and a hat two eighths later.
                if (_beat % 4 == 0) Add(Cached("kick", () => Note(95, .14, "sine", .35, 45)), 0, true, t);
                else if (_beat % 4 == 2) Add(Cached("hat", () => Click(.10, .06, 6000)), 0, true, t);
                double f = Arp[_beat % Arp.Length] * (p > 0.5 ? 2 : 1);   // ×2 past 50%
                // Lengths are rounded to the millisecond so cache keys repeat as pace drifts; each
                // arpeggio note lasts 90% of an eighth.
                var len = Math.Round(step * .9, 3);
                Add(Cached($"arp{f}/{len}", () => Note(f, len, "triangle", .09)), 0, true, t);
                // Every eighth eighth starts a bass note 3.6 eighths long at half of Arp[0].
                if (_beat % 8 == 0) { var bl = Math.Round(step * 3.6, 3); Add(Cached($"bass{bl}", () => Note(Arp[0] / 2.0, bl, "sine", .16)), 0, true, t); }
                _beat++;
                // _nextAt is absolute, so beat times depend on the sample clock and not on when
                // Fill happens to run.
                _nextAt += (long)(step * Rate);
            }
        }

        // ============================================================ live feed
        /// <summary>Null silences; non-null unlocks the engine for it.</summary>
        public static void SetLive(Action<float[], int> fill) { if (fill != null) Unlock(); lock (Gate) _live = fill; }

        // ============================================================ the feeder
        /// <summary>
        /// Mixes the next buffer from the scheduled voices and the live feed,
        /// then limits it into 16-bit samples.
        /// </summary>
        private static void Fill(short[] outBuf)
        {
            // Float mix of one buffer; it may exceed ±1 until the limiter below.
            var f = new float[BufSamples];
            lock (Gate)
            {
                Schedule();
                long end = _now + BufSamples;
                // Walks backwards so that RemoveAt does not skip entries.
                for (int k = Voices.Count - 1; k >= 0; k--)
                {
                    var v = Voices[k];
                    // Voices that start in a later buffer are left for later.
                    if (v.Start >= end) continue;
                    float g = v.Music ? 0.5f : 1f;
                    // A voice whose start is already behind the cursor joins mid-way and skips its
                    // earlier samples.
                    long from = Math.Max(v.Start, _now);
                    // r is the offset into the voice's data. For example, Start = _now + 300
                    // writes f[300..1023] from Data[0..723], or stops earlier if the data ends
                    // first.
                    for (long i = from; i < end; i++) { long r = i - v.Start; if (r >= v.Data.Length) break; f[i - _now] += v.Data[r] * g; }
                    // Removed once its last sample falls inside this buffer.
                    if (v.Start + v.Data.Length <= end) Voices.RemoveAt(k);
                }
                // The cursor advances before the live callback, which gets the mixed buffer and
                // the rate and can add to it in place.
                _now = end;
                _live?.Invoke(f, Rate);
            }
            // Attack and release times in milliseconds.
            const double kA = 3, kR = 250;
            // Per-sample smoothing coefficients: exp(−1/(0.003·44100)) ≈ 0.9925 for attack and ≈
            // 0.99991 for release.
            double aA = Math.Exp(-1 / (kA * 1e-3 * Rate)), aR = Math.Exp(-1 / (kR * 1e-3 * Rate));
            for (int i = 0; i < BufSamples; i++)
            {
                double x = f[i], ax = Math.Abs(x);
                // The envelope climbs quickly toward louder samples and falls slowly. It persists
                // across buffers and only the feeder thread touches it.
                _env = ax > _env ? aA * _env + (1 - aA) * ax : aR * _env + (1 - aR) * ax;
                // Above 0.158 the gain falls as the envelope grows: an envelope of 0.316 gives
                // 2^(−0.833) ≈ 0.56.
                double gain = _env > 0.158 ? Math.Pow(_env / 0.158, -1 / 1.2) : 1.0;
                // tanh soft-clips to (−1, 1) after a drive of 1.6, and the 0.9 scale keeps each
                // sample within 90% of full scale, so the cast to short cannot overflow.
                double y = Math.Tanh(x * gain * 1.6);
                outBuf[i] = (short)(y * 0.9 * short.MaxValue);
            }
        }

        /// <summary>
        /// Opens the default device (−1, the wave mapper) with no callback and polls the done flags
        /// instead; a failed open or any exception sets _failed and ends the thread.
        /// </summary>
        private static void Run()
        {
            try
            {
                // 16-bit mono PCM (format tag 1) uses 2 bytes per sample, so 88200 bytes per
                // second.
                var fmt = new WaveFormat { wFormatTag = 1, nChannels = 1, nSamplesPerSec = Rate,
                    nAvgBytesPerSec = Rate * 2, nBlockAlign = 2, wBitsPerSample = 16 };
                if (waveOutOpen(out IntPtr h, -1, ref fmt, IntPtr.Zero, IntPtr.Zero, 0) != 0) { _failed = true; return; }
                int hdrSize = Marshal.SizeOf(typeof(WaveHdr));
                var bufs = new IntPtr[Buffers]; var samples = new short[BufSamples];
                for (int i = 0; i < Buffers; i++)
                {
                    // Unmanaged memory keeps each header and its data at fixed addresses while the
                    // driver holds them.
                    var data = Marshal.AllocHGlobal(BufSamples * 2);
                    bufs[i] = Marshal.AllocHGlobal(hdrSize);
                    Marshal.StructureToPtr(new WaveHdr { lpData = data, dwBufferLength = BufSamples * 2 }, bufs[i], false);
                    // Each header is prepared once here and reused for every write.
                    waveOutPrepareHeader(h, bufs[i], hdrSize);
                    Marshal.WriteInt32(bufs[i], (int)Marshal.OffsetOf(typeof(WaveHdr), nameof(WaveHdr.dwFlags)),
                        Marshal.ReadInt32(bufs[i], (int)Marshal.OffsetOf(typeof(WaveHdr), nameof(WaveHdr.dwFlags))) | 1); // mark done so it gets filled
                }
                // Flags are read and written straight in unmanaged memory because the driver
                // updates them there.
                int flagsOffset = (int)Marshal.OffsetOf(typeof(WaveHdr), nameof(WaveHdr.dwFlags));
                while (true)
                {
                    bool any = false;
                    foreach (var h2 in bufs)
                    {
                        int f = Marshal.ReadInt32(h2, flagsOffset);
                        if ((f & 1) == 0) continue;                          // driver still has it
                        // Each Fill advances _now by one buffer, so the clock counts buffers
                        // handed to the driver, not audio already heard.
                        Fill(samples);
                        // lpData is the header's first field, so reading a pointer at offset 0
                        // gets the data buffer.
                        IntPtr data = Marshal.ReadIntPtr(h2); Marshal.Copy(samples, 0, data, BufSamples);
                        // The done bit is cleared before the write, so later polls skip this
                        // buffer until the driver sets the bit again.
                        Marshal.WriteInt32(h2, flagsOffset, Marshal.ReadInt32(h2, flagsOffset) & ~1);
                        waveOutWrite(h, h2, hdrSize);
                        any = true;
                    }
                    // Sleeps 4 ms only when nothing was refilled, well under one 23 ms buffer.
                    if (!any) Thread.Sleep(4);
                }
            }
            catch (Exception) { _failed = true; }
        }
    }

    /// <summary>
    /// Snapshot of theme colours taken by Read; calling Read again picks up a changed theme.
    /// </summary>
    public class Palette
    {
        public Color Surface, Line, InkStrong, PrimarySoft, Blue, Red, Green, GreenDark, Orange, Purple, Pink, Teal, Bg;
        /// <summary>The hues, in order, that Hue cycles through.</summary>
        public static readonly string[] Hues = { "blue", "green", "orange", "purple", "pink", "teal", "red" };
        /// <summary>
        /// Set by Read when the background's luminance is below 0.4.
        /// </summary>
        public bool Dark;
        /// <summary>
        /// A key whose resource is not a SolidColorBrush reads as gray.
        /// </summary>
        private static Color C(string key) { return Ui.B(key) is SolidColorBrush s ? s.Color : Colors.Gray; }
        public static Palette Read()
        {
            var p = new Palette { Surface = C("Surface"), Line = C("Line"), InkStrong = C("InkStrong"),
                PrimarySoft = C("PrimarySoft"), Blue = C("Blue"), Red = C("Red"), Green = C("Green"),
                GreenDark = C("GreenDark"), Orange = C("Orange"), Purple = C("Purple"), Pink = C("Pink"),
                Teal = C("Teal"), Bg = C("Bg") };
            // Rec. 709 luma weights applied to the 0–255 channels; a background of (30,30,30)
            // gives about 0.12, so Dark is true.
            p.Dark = (0.2126 * p.Bg.R + 0.7152 * p.Bg.G + 0.0722 * p.Bg.B) / 255 < 0.4;
            return p;
        }

        /// <summary>
        /// The index wraps over the seven names, so Hue(7) is blue again; any name not matched maps
        /// to Red.
        /// </summary>
        public Color Hue(int i) => Hues[i % Hues.Length] switch
        {
            "blue" => Blue, "green" => Green, "orange" => Orange, "purple" => Purple,
            "pink" => Pink, "teal" => Teal, _ => Red,
        };
        /// <summary>
        /// Blends each channel linearly, where amount 0 gives a and 1 gives b; FromRgb makes the
        /// result opaque, whatever the inputs' alpha.
        /// </summary>
        public static Color Mix(Color a, Color b, double amount) => Color.FromRgb(
            (byte)Js.Round(a.R + (b.R - a.R) * amount),
            (byte)Js.Round(a.G + (b.G - a.G) * amount),
            (byte)Js.Round(a.B + (b.B - a.B) * amount));
        // Same colour, new alpha — for the halo and translucent hues below.
        public static Color Alpha(Color c, double a) => Color.FromArgb(
            (byte)Math.Max(0, Math.Min(255, Math.Round(a * 255))), c.R, c.G, c.B);
        /// <summary>A frozen brush of the colour.</summary>
        public static SolidColorBrush Brush(Color c) { var b = new SolidColorBrush(c); b.Freeze(); return b; }
    }

    /// <summary>
    /// One animated effect, drawn by Draw until Life has passed since Born; Kind selects ring,
    /// burst or floating text.
    /// </summary>
    public class Fx
    {
        public string Kind;          // burst | ring | float
        /// <summary>
        /// Born and Life use the same time units as the now passed to Draw; Size scales ring radius
        /// and dot size.
        /// </summary>
        public double X, Y, Born, Life, Size = 1;
        public Color Color;
        public Color Stroke = Color.FromArgb(0x4D, 0, 0, 0);
        public string Text;
        /// <summary>
        /// For each particle: its angle in radians and the distance in pixels it reaches at the end
        /// of its life.
        /// </summary>
        public (double A, double R)[] Dots;
        private static readonly Random Rnd = new Random();

        /// <summary>
        /// A burst of particles flying out from a point in the given colour.
        /// </summary>
        public static Fx Burst(double x, double y, Color color, double now, int n = 9, double size = 1)
            => new Fx { Kind = "burst", X = x, Y = y, Born = now, Life = .55, Color = color, Size = size,
                Dots = Enumerable.Range(0, n).Select(i => (i / (double)n * Math.PI * 2 + Rnd.NextDouble() * .5,
                    40 + Rnd.NextDouble() * 70)).ToArray() };
        /// <summary>
        /// Draws the live effects and drops the ones that have run out.
        /// </summary>
        public static void Draw(DrawingContext dc, List<Fx> fx, double now, double fontPx)
        {
            // Walks backwards so RemoveAt keeps indices valid; expired effects are removed from
            // the caller's list during drawing.
            for (int i = fx.Count - 1; i >= 0; i--)
            {
                // t is the fraction of life used; an effect born in the future is drawn at its
                // start.
                var f = fx[i]; double t = (now - f.Born) / f.Life;
                if (t >= 1) { fx.RemoveAt(i); continue; }
                if (t < 0) t = 0;
                // Fades linearly to transparent; the Pop at the end of the loop body matches this
                // push.
                dc.PushOpacity(1 - t);
                if (f.Kind == "ring")
                {
                    // The radius grows from 0.6·Size to 1.7·Size while the pen thins from 4 to 1.
                    dc.DrawEllipse(null, new Pen(new SolidColorBrush(f.Color), 3 * (1 - t) + 1),
                        new Point(f.X, f.Y), f.Size * (.6 + t * 1.1), f.Size * (.6 + t * 1.1));
                }
                else if (f.Kind == "burst")
                {
                    var b = new SolidColorBrush(f.Color);
                    foreach (var (a, d) in f.Dots)
                    {
                        // Dots shrink from 3.4·Size + 0.6 to 0.6 over their life.
                        double r = 3.4 * f.Size * (1 - t) + .6;
                        // Each dot travels along its angle to distance d at t = 1, plus a drop of
                        // 30·t² downward.
                        dc.DrawEllipse(b, null, new Point(f.X + Math.Cos(a) * d * t, f.Y + Math.Sin(a) * d * t + 30 * t * t), r, r);
                    }
                }
                else if (f.Kind == "float" && f.Text != null)
                {
                    // The text rises 38 px over its life with a 4 px outline.
                    ArcadeText.Outlined(dc, f.Text, fontPx, false,
                        new Point(f.X, f.Y - 38 * t), f.Color, f.Stroke, 4);
                }
                dc.Pop();
            }
        }
    }

    // ============================================================
    // Text via FormattedText→Geometry, cached.
    // ============================================================
    public static class ArcadeText
    {
        /// <summary>
        /// Geometry centred on the origin, plus its width and height, keyed by text and rounded
        /// size.
        /// </summary>
        private static readonly Dictionary<string, (Geometry G, double W, double H)> Cache
            = new Dictionary<string, (Geometry, double, double)>();

        private static Typeface _sans, _hindi;
        /// <summary>
        /// Both typefaces are built together on first use and reused after that.
        /// </summary>
        private static Typeface Face(bool hindi)
        {
            if (_sans == null) { _sans = new Typeface(Ui.F("Sans"), FontStyles.Normal, FontWeights.Black, FontStretches.Normal); _hindi = new Typeface(Ui.F("Hindi"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal); }
            return hindi ? _hindi : _sans;
        }
        /// <summary>
        /// Any character in the Devanagari block U+0900–U+097F selects the Hindi face.
        /// </summary>
        public static bool IsHindi(string s) => s.Any(c => c >= 0x0900 && c <= 0x097f);
        /// <summary>
        /// Without a weight the cached faces are used; with one, a new Typeface is built on each
        /// call.
        /// </summary>
        public static FormattedText Formatted(string text, double px, Brush fill, FontWeight? weight = null)
        {
            bool hi = IsHindi(text);
            var tf = weight == null
                ? Face(hi)
                : new Typeface(Ui.F(hi ? "Hindi" : "Sans"), FontStyles.Normal, weight.Value, FontStretches.Normal);
            return new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight, tf, px, fill);
        }

        private static (Geometry G, double W, double H) Shape(string text, double px)
        {
            // Size is rounded to 0.1 px both in the key and for rendering, so nearby sizes share
            // one geometry.
            string key = text + "|" + Math.Round(px, 1);
            if (!Cache.TryGetValue(key, out var c))
            {
                // The whole cache is dropped once it passes 800 entries.
                if (Cache.Count > 800) Cache.Clear();
                var ft = Formatted(text, Math.Round(px, 1), Brushes.Black);
                // Offsetting by half the width and height centres the glyphs on (0,0), so Outlined
                // places them with a single translate.
                var g = ft.BuildGeometry(new Point(-ft.Width / 2, -ft.Height / 2));
                // Frozen geometry can be reused across draws without being copied.
                g.Freeze();
                c = Cache[key] = (g, ft.Width, ft.Height);
            }
            return c;
        }
        public static void Outlined(DrawingContext dc, string text, double px, bool unused,
            Point at, Color fill, Color stroke, double strokeW)
        {
            var c = Shape(text, px);
            dc.PushTransform(new TranslateTransform(at.X, at.Y));
            var pen = new Pen(new SolidColorBrush(stroke), strokeW) { LineJoin = PenLineJoin.Round };
            // The stroke is drawn first and the fill on top, so only the outer half of the stroke
            // shows; round joins avoid spikes at sharp corners.
            dc.DrawGeometry(null, pen, c.G);
            dc.DrawGeometry(new SolidColorBrush(fill), null, c.G);
            dc.Pop();
        }
    }

    /// <summary>
    /// Element that draws entirely through Paint, clipped to its own bounds.
    /// </summary>
    public class DrawField : FrameworkElement
    {
        /// <summary>
        /// Called on every render with the context and the element's size.
        /// </summary>
        public Action<DrawingContext, double, double> Paint;
        protected override void OnRender(DrawingContext dc)
        {
            dc.PushClip(new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight)));
            // A transparent fill makes the whole area hit-testable for mouse input.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));
            Paint?.Invoke(dc, ActualWidth, ActualHeight);
            dc.Pop();
        }
    }

    /// <summary>
    /// Holds a round's figures, the previous Best record, an IsBest flag and extra pairs of
    /// strings.
    /// </summary>
    public class ArcadeOutcome
    {
        public int Points, Level;
        public double Accuracy, Played;
        public Best Prev;
        public bool IsBest;
        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        public List<(string, string)> Extra = new List<(string, string)>();
    }
}
