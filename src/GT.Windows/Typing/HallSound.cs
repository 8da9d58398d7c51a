using System;
using System.IO;
using System.Windows.Media;

namespace GT.Windows.Typing
{
    /// <summary>The synthesised sound of other candidates typing in an exam hall.</summary>
    public static class HallSound
    {
        /// <summary>
        /// Samples per second, used for the mix length and for the WAV header's sample rate and
        /// byte rate.
        /// </summary>
        private const int Rate = 22050;
        private const int LoopSeconds = 24;

        /// <summary>
        /// Part of the temp file's name, so each count renders and keeps its own loop file.
        /// </summary>
        private static int _candidates = 4;
        private static bool _wanted, _playing;
        private static MediaPlayer _player;

        /// <summary>Whether the candidate wants the hall sound; remembered between runs.</summary>
        public static bool On => Store.Prefs.HallSound;

        public static void SetOn(bool on) => Switch(on, _candidates);

        /// <summary>Turns the hall sound on or off, with this many other candidates typing.</summary>
        public static void Switch(bool on, int candidates = 4)
        {
            // A new count drops the player, so the next Refresh renders and opens a loop for that
            // count. Close also clears _playing, so Refresh below starts it again if it is wanted.
            if (candidates != _candidates)
            {
                _candidates = Math.Max(1, candidates);
                Close();
            }
            if (Store.Prefs.HallSound != on)
            {
                Store.Prefs.HallSound = on;
                Store.SavePrefs();
            }
            Refresh();
        }

        /// <summary>The typing screen says whether the hall is busy now; the sound plays while it is and the sound is on.</summary>
        public static void Playing(bool playing)
        {
            _wanted = playing;
            Refresh();
        }

        /// <summary>Writes one loop of the hall sound to a WAV file.</summary>
        public static void RenderWav(string path) => File.WriteAllBytes(path, Wav(Render(_candidates, LoopSeconds)));

        private static void Refresh()
        {
            bool play = _wanted && On;
            // Playing and Switch may repeat the same state; this keeps a repeat from rendering or
            // restarting anything.
            if (play == _playing) return;
            _playing = play;
            if (!play)
            {
                // Paused, not closed, so turning back on reuses the rendered loop.
                _player?.Pause();
                return;
            }
            try
            {
                if (_player == null)
                {
                    var file = Path.Combine(Path.GetTempPath(), "garsaria-hall-" + _candidates + ".wav");
                    RenderWav(file);
                    var player = new MediaPlayer { Volume = 0.6 };
                    // Rewinding on end gives an endless loop. Render wraps late key sounds to the
                    // start, so the join has no gap.
                    player.MediaEnded += (s, e) => { player.Position = TimeSpan.Zero; player.Play(); };
                    player.Open(new Uri(file));
                    _player = player;
                }
                _player.Play();
            }
            catch (Exception)
            {
                // No sound device or no temp folder: the test goes on in silence.
                _playing = false;
            }
        }

        private static void Close()
        {
            if (_player == null) return;
            _player.Close();
            _player = null;
            _playing = false;
        }

        /// <summary>
        /// Other candidates typing around the room: each one a keyboard of its own pitch and distance, typing in
        /// bursts with short stops, a deeper thump for the space bar, over a quiet room tone. Key sounds that run
        /// past the end wrap to the start, so the loop has no seam.
        /// </summary>
        private static float[] Render(int candidates, int seconds)
        {
            int n = Rate * seconds;
            var mix = new float[n];
            // Seeded by the count, so the same count always renders the same loop.
            var random = new Random(7 + candidates);

            double room = 0;
            for (int i = 0; i < n; i++)
            {
                // One-pole low-pass: each sample moves 2% of the way toward fresh white noise,
                // leaving a soft rumble under the keys.
                room += 0.02 * (random.NextDouble() * 2 - 1 - room);
                mix[i] = (float)(room * 0.05);
            }

            for (int c = 0; c < candidates; c++)
            {
                // Per candidate: ring 900–1800 Hz, gain 0.25–0.6, 2.8–4.6 keys a second, first key
                // within half a second.
                double pitch = 900 + random.NextDouble() * 900;
                double gain = 0.25 + random.NextDouble() * 0.35;
                double keysPerSecond = 2.8 + random.NextDouble() * 1.8;
                double t = random.NextDouble() * 0.5;
                int sinceSpace = 0;
                while (t < seconds)
                {
                    // A space comes only after at least four other keys, then with a 30% chance
                    // per key.
                    bool space = sinceSpace >= 4 && random.NextDouble() < 0.3;
                    sinceSpace = space ? 0 : sinceSpace + 1;
                    Key(mix, (int)(t * Rate), space ? 380 : pitch * (0.92 + random.NextDouble() * 0.16), space ? 0.03 : 0.012, gain * (0.7 + random.NextDouble() * 0.3), random);
                    // Exponential gap with a cap: 1 − 0.9u lies in [0.1, 1], so −ln is at most
                    // about 2.3. At 4 keys a second the gap is 0.04–0.62 s.
                    t += -Math.Log(1 - random.NextDouble() * 0.9) / keysPerSecond + 0.04;
                    // About one key in 33 is followed by a stop of 0.6–2.5 s.
                    if (random.NextDouble() < 0.03) t += 0.6 + random.NextDouble() * 1.9;
                }
            }

            float peak = 0;
            foreach (var v in mix) peak = Math.Max(peak, Math.Abs(v));
            // Scales the loudest sample to 0.5 for headroom. An all-zero mix is left as it is,
            // which avoids dividing by zero.
            if (peak > 0)
                for (int i = 0; i < n; i++) mix[i] = mix[i] / peak * 0.5f;
            return mix;
        }

        /// <summary>One key press: a filtered click of noise with a short ring at the key's pitch.</summary>
        private static void Key(float[] mix, int at, double pitch, double decaySec, double gain, Random random)
        {
            // Six time constants leave about 0.25% of the start. For 0.012 s that is 0.072 s, or
            // 1587 samples.
            int length = (int)(decaySec * 6 * Rate);
            double filtered = 0;
            for (int i = 0; i < length; i++)
            {
                double time = (double)i / Rate;
                double envelope = Math.Exp(-time / decaySec);
                filtered += 0.35 * (random.NextDouble() * 2 - 1 - filtered);
                // The ring fades faster than the click, with 0.6 of its time constant.
                double ring = Math.Sin(2 * Math.PI * pitch * time) * Math.Exp(-time / (decaySec * 0.6));
                // The modulo wraps a press near the end onto the start of the loop.
                mix[(at + i) % mix.Length] += (float)(gain * envelope * (0.6 * filtered + 0.4 * ring));
            }
        }

        /// <summary>16-bit mono PCM WAV.</summary>
        private static byte[] Wav(float[] samples)
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            // RIFF size is the file less its first 8 bytes: the 44-byte header gives 36 plus the
            // data bytes.
            bw.Write("RIFF".ToCharArray()); bw.Write(36 + samples.Length * 2);
            bw.Write("WAVE".ToCharArray()); bw.Write("fmt ".ToCharArray());
            // fmt chunk of 16 bytes, format 1 (PCM), 1 channel.
            bw.Write(16); bw.Write((short)1); bw.Write((short)1); bw.Write(Rate);
            // Byte rate is Rate × 2 and block align 2, because each mono sample takes 2 bytes.
            bw.Write(Rate * 2); bw.Write((short)2); bw.Write((short)16);
            bw.Write("data".ToCharArray()); bw.Write(samples.Length * 2);
            // Clamped before the cast, so a sample past ±1 saturates instead of wrapping.
            foreach (var v in samples) bw.Write((short)Math.Max(short.MinValue, Math.Min(short.MaxValue, v * 32767)));
            return ms.ToArray();
        }
    }
}
