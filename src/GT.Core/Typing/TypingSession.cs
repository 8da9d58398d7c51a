/*
 * Runs one timed typing test on an injected millisecond clock. Type and Backspace accept or refuse
 * each key under the session's rules, keep one text unit per key, and rebuild the typed and shown
 * text from those units. Tick, Snapshot, Type, Backspace, Pause and Finish each call Advance,
 * which ends a resume countdown, records a keystroke sample every five seconds of run time, saves,
 * and ends the test when time is up. Run time is the banked total from finished stretches plus the
 * stretch now running. A saved SessionState restores the test in a paused state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using GT.Core.Keyboards;
using GT.Core.Models;
using GT.Core.Text;

[assembly: InternalsVisibleTo("GT.Core.Tests")]

namespace GT.Core.Typing
{
    /// <summary>The typing engine of one test: clock, keys, rules, pauses and the finished attempt.</summary>
    public class TypingSession
    {
        /// <summary>
        /// The timeline stores one raw-key count for every 5000 ms of run time.
        /// </summary>
        private const int TimelineStepMs = 5000;
        /// <summary>
        /// Resume waits this long before the clock runs again, and the wait counts as paused time.
        /// </summary>
        private const int CountdownMs = 3000;

        private readonly ITypingBox _box;
        private readonly Func<long> _now;
        /// <summary>
        /// One entry per accepted key, holding the text that key produced. Backspace removes the
        /// last entry, so a key that produced several characters is deleted as a whole.
        /// </summary>
        private readonly List<string> _units = new List<string>();
        private readonly List<int> _timeline = new List<int>();
        private readonly string _original;

        /// <summary>
        /// _typed is the engine's rendering of the units; _shown is what the box displays, which is
        /// _typed converted when the engine kind is KrutiDev.
        /// </summary>
        private string _typed = "", _shown = "";
        private bool _started, _paused, _finished, _announced;

        /// <summary>A space was refused at the input limit: the last word is done and only Backspace works.</summary>
        private bool _atLimit;
        /// <summary>
        /// Clock times in milliseconds: _elapsedBefore is run time banked up to the last pause,
        /// _runFrom is when the current run stretch began, _pausedMs is the total paused time, and
        /// _pausedFrom is when the current pause began.
        /// </summary>
        private long _elapsedBefore, _runFrom, _pausedMs, _pausedFrom;
        private long? _countdownFrom;
        /// <summary>
        /// _keyPresses counts accepted keys and backspaces, _rawKeys counts only typed keys, and
        /// _furthestWord is the highest word index reached, which the backspace rules measure
        /// against.
        /// </summary>
        private int _pauses, _keyPresses, _backspaces, _rawKeys, _furthestWord;

        public TypingSession(SessionOptions opts, ITypingBox box)
            : this(opts, box, Stopwatch.StartNew())
        {
        }

        /// <summary>
        /// Takes the stopwatch as a parameter so the clock lambda can capture it.
        /// </summary>
        private TypingSession(SessionOptions opts, ITypingBox box, Stopwatch watch)
            : this(opts, box, () => watch.ElapsedMilliseconds)
        {
        }

        /// <summary>A session on the given clock (milliseconds).</summary>
        internal TypingSession(SessionOptions opts, ITypingBox box, Func<long> clockMs)
        {
            Opts = opts;
            _box = box;
            _now = clockMs;
            SoundOn = opts.Sound;
            // The text compared against at the end. PassageWords is counted from it, so
            // OriginalRaw wins over Text when both are set.
            _original = opts.OriginalRaw ?? opts.Text ?? "";
            PassageWords = Js.SplitWords(_original).Count;

            var saved = opts.Resume;
            if (saved != null)
            {
                // Saved units are restored as they were; a save that has only Typed is split into
                // code points, one unit each.
                if (saved.Units != null && saved.Units.Count > 0) _units.AddRange(saved.Units);
                else if (!string.IsNullOrEmpty(saved.Typed)) _units.AddRange(Js.CodePoints(saved.Typed));
                // Banked time is capped at the duration. A save made after time ran out resumes
                // with nothing left and ends on the first Advance after the countdown.
                _elapsedBefore = Math.Min(saved.ElapsedMs, DurationMs);
                _pausedMs = saved.PausedMs;
                // A test saved while the clock ran was broken off: that counts as a pause.
                _pauses = saved.Pauses + (saved.Paused ? 0 : 1);
                _keyPresses = saved.KeyPresses;
                _backspaces = saved.Backspaces;
                _rawKeys = saved.RawKeys;
                _furthestWord = saved.FurthestWord;
                _atLimit = saved.AtLimit;
                if (saved.Timeline != null) _timeline.AddRange(saved.Timeline);
                // A restored test is started but paused, with the pause beginning now; the clock
                // runs again only after Resume's countdown.
                _started = true;
                _paused = true;
                _pausedFrom = _now();
                // Rebuilds the text from the restored units and shows it in the box.
                TextChanged();
            }
        }

        public event Action Click;

        public SessionOptions Opts { get; }

        public bool SoundOn { get; set; }

        /// <summary>The typed text as the screen shows it: Kruti Dev keystrokes as the Devanagari they stand for.</summary>
        public string TypedText => _shown;

        public int PassageWords { get; }

        public bool IsPaused => _paused;

        /// <summary>
        /// For example, 600 seconds gives 600000.
        /// </summary>
        private long DurationMs => (long)Math.Round(Opts.DurationSec * 1000);

        private bool Running => _started && !_paused && !_finished;

        /// <summary>
        /// While paused or finished this is the banked time. While running it is capped at the
        /// duration, so a late read never reports more.
        /// </summary>
        private long Elapsed => Running ? Math.Min(_elapsedBefore + _now() - _runFrom, DurationMs) : _elapsedBefore;

        /// <summary>The clock tick (every 250 ms): starts the clock on mount, ends the countdown, samples the timeline and ends the test at the time.</summary>
        public void Tick()
        {
            // With StartOnMount the clock starts on the first tick; otherwise the first accepted
            // key starts it.
            if (!_started && Opts.StartOnMount && !_finished) StartClock(_now());
            Advance();
        }

        public SessionView Snapshot()
        {
            Advance();
            var words = Js.SplitWords(_typed).Count;
            long elapsed = Elapsed;
            double minutes = elapsed / 60000.0;
            int current = CurrentWord(words);
            // Current wraps when the passage repeats, so word 23 of a 10-word passage shows as 3.
            // Wpm is code points divided by five per minute, held at 0 for the first second; 250
            // code points after 2 minutes give 25 before Js.Round. Countdown shows 3, 2, 1: at
            // 1500 ms, integer division gives 3 - 1 = 2, and it never goes below 1.
            return new SessionView
            {
                Current = Opts.AllowRepeat && PassageWords > 0 ? current % PassageWords : current,
                Words = words,
                Chars = Js.CodePointCount(_typed),
                RemainingSec = Math.Max(0, (DurationMs - elapsed) / 1000.0),
                Started = _started,
                Paused = _paused,
                Finished = _finished,
                Wpm = elapsed >= 1000 ? Js.Round(Js.CodePointCount(_typed) / 5.0 / minutes) : 0,
                Keystrokes = _keyPresses,
                Backspaces = _backspaces,
                Countdown = _countdownFrom == null ? 0 : (int)Math.Max(1, 3 - (_now() - _countdownFrom.Value) / 1000),
                Pauses = _pauses,
            };
        }

        /// <summary>A key that types: the engine maps the physical key (and what Windows typed) to the layout's text. False when the rules refuse it.</summary>
        public bool Type(string code, bool shift, bool altGr, string osText)
        {
            Advance();
            if (_finished || _paused) return false;
            // Without an engine the OS text is used as it is; an empty result is refused.
            var unit = Opts.Engine != null ? Opts.Engine.Type(code, shift, altGr, osText) : osText;
            if (string.IsNullOrEmpty(unit)) return false;

            int words = Js.SplitWords(_typed).Count;
            bool endsInSpace = _typed.Length > 0 && Js.IsWs(_typed[_typed.Length - 1]);
            // Whitespace keys are checked against the space rules; other keys are checked only
            // against the word limit.
            if (unit.All(Js.IsWs))
            {
                // When double spaces are blocked, a second whitespace in a row is refused.
                if (Opts.BlockDoubleSpace && endsInSpace) return false;
                // With LockSpaceAtEnd and no repeat, a space after the passage's last word is
                // refused.
                if (Opts.LockSpaceAtEnd && !Opts.AllowRepeat && PassageWords > 0 && words >= PassageWords) return false;
                // At StopAtWords words, the space is refused and _atLimit is set, which marks the
                // last word as done.
                if (Opts.StopAtWords != null && words >= Opts.StopAtWords.Value)
                {
                    _atLimit = true;
                    return false;
                }
            }
            else if (Opts.StopAtWords != null)
            {
                bool startsWord = _typed.Length == 0 || endsInSpace;
                // Letters may still extend the last allowed word but may not start a new one or
                // follow a refused space. With a limit of 3, "a b c" accepts "d" until a space has
                // been refused; after that only Backspace works.
                if (words > Opts.StopAtWords.Value || (words == Opts.StopAtWords.Value && (startsWord || _atLimit))) return false;
            }

            // The first accepted key starts the clock and raises OnStart.
            if (!_started) StartClock(_now());
            _units.Add(unit);
            _keyPresses++;
            _rawKeys++;
            Accepted();
            return true;
        }

        /// <summary>Backspace: deletes the last key's text where the backspace rule lets it. False when refused.</summary>
        public bool Backspace()
        {
            Advance();
            if (_finished || _paused || _units.Count == 0) return false;
            var rule = Opts.Backspace;
            // "disabled" refuses every backspace; any rule other than the two word rules below
            // lets every backspace through.
            if (rule == "disabled") return false;
            if (rule == "current-word" || rule == "current-and-previous-word")
            {
                // The word the deleted character belongs to; a space belongs to the word before it.
                int wordOfLast = Math.Max(0, Js.SplitWords(_typed).Count - 1);
                // A reach of 0 allows deleting only within the furthest word, and 1 also within
                // the word before it. After "ab cd " the furthest word is 2 and the last
                // character, a space, belongs to word 1. So current-word refuses it and
                // current-and-previous-word allows it.
                int reach = rule == "current-word" ? 0 : 1;
                if (wordOfLast < _furthestWord - reach) return false;
            }
            if (!_started) StartClock(_now());
            _units.RemoveAt(_units.Count - 1);
            // Any deletion lifts the input-limit lock, so the last word can be retyped.
            _atLimit = false;
            _keyPresses++;
            _backspaces++;
            Accepted();
            return true;
        }

        public void Pause()
        {
            // Does nothing before the test starts. Advance may end the test or finish a countdown
            // before the checks below.
            if (_finished || !_started) return;
            Advance();
            if (_finished) return;
            if (_paused)
            {
                // Pausing again during the countdown stops it.
                _countdownFrom = null;
                return;
            }
            long now = _now();
            // Banks the running stretch, capped at the duration, then saves the paused state.
            _elapsedBefore = Math.Min(_elapsedBefore + now - _runFrom, DurationMs);
            _paused = true;
            _pausedFrom = now;
            _pauses++;
            Save();
        }

        /// <summary>Runs the clock again after a 3-2-1 countdown.</summary>
        public void Resume()
        {
            // A second Resume during a countdown is ignored; Advance ends the countdown once
            // CountdownMs have passed.
            if (_finished || !_paused || _countdownFrom != null) return;
            _countdownFrom = _now();
        }

        public void Finish()
        {
            if (_finished) return;
            Advance();
            if (_finished) return;
            End(_now());
        }

        public void Discard()
        {
            // Marks the test finished without calling OnFinish, so no result is produced and later
            // keys are refused.
            _finished = true;
            _countdownFrom = null;
        }

        private void StartClock(long at)
        {
            _started = true;
            _runFrom = at;
            Announce();
        }

        private void Announce()
        {
            // OnStart fires at most once, whether the clock starts on mount, on the first key, or
            // after a restored test's countdown.
            if (_announced) return;
            _announced = true;
            Opts.OnStart?.Invoke();
        }

        /// <summary>Brings the session up to the clock: the countdown's end, timeline samples and saves, and the end of time.</summary>
        private void Advance()
        {
            if (_finished) return;
            long now = _now();
            if (_countdownFrom != null && now - _countdownFrom.Value >= CountdownMs)
            {
                // The run restarts at the countdown's scheduled end, not at the time of this tick,
                // and the countdown counts as paused time. A pause begun at 10000 with Resume at
                // 20000 runs again from 23000 and adds 13000 to the paused total.
                long runAt = _countdownFrom.Value + CountdownMs;
                _countdownFrom = null;
                _paused = false;
                _pausedMs += runAt - _pausedFrom;
                _runFrom = runAt;
                Announce();
            }
            if (!Running) return;
            long elapsed = Elapsed;
            bool sampled = false;
            // Adds a sample for every 5-second mark the run has passed, each with the current
            // raw-key count. At 12000 ms with no samples yet, samples for 5000 and 10000 are both
            // added.
            while ((long)(_timeline.Count + 1) * TimelineStepMs <= elapsed)
            {
                _timeline.Add(_rawKeys);
                sampled = true;
            }
            if (elapsed >= DurationMs)
            {
                // Ends at the moment time ran out, _runFrom + DurationMs - _elapsedBefore, so the
                // reported elapsed time equals the duration even when the tick came late.
                End(_runFrom + DurationMs - _elapsedBefore);
                return;
            }
            // Saves whenever a new timeline sample was added, that is, every five seconds of run
            // time.
            if (sampled) Save();
        }

        private void End(long at)
        {
            // Closes the open run or pause stretch at the given time before the result is
            // reported.
            if (Running) _elapsedBefore = Math.Min(_elapsedBefore + at - _runFrom, DurationMs);
            else if (_paused) _pausedMs += Math.Max(0, at - _pausedFrom);
            _finished = true;
            _countdownFrom = null;
            // Times go out in seconds, and the timeline is copied so later changes to the session
            // cannot reach the result.
            Opts.OnFinish?.Invoke(new RawAttempt
            {
                Original = OriginalFor(Js.SplitWords(_typed).Count),
                Typed = Opts.OriginalRaw == null ? _shown : _typed, // Kruti Dev keys against their own text, else as shown
                ElapsedSec = _elapsedBefore / 1000.0,
                Backspaces = _backspaces,
                KeyPresses = _keyPresses,
                RawKeys = _rawKeys,
                Language = Opts.Language,
                Pauses = _pauses,
                PausedSec = _pausedMs / 1000.0,
                Timeline = new List<int>(_timeline),
            });
        }

        /// <summary>The passage to compare with; when it repeats, as many times over as the typing went.</summary>
        private string OriginalFor(int typedWords)
        {
            // Without repeat, or when the typing fits within one passage, the comparison uses the
            // passage as it is.
            if (!Opts.AllowRepeat || PassageWords == 0 || typedWords <= PassageWords) return _original;
            // Ceiling division: 25 typed words over a 10-word passage need 3 copies, joined by
            // single spaces.
            int times = (typedWords + PassageWords - 1) / PassageWords;
            return string.Join(" ", Enumerable.Repeat(Js.Trim(_original), times));
        }

        private void Save()
        {
            // Nothing is saved before the first accepted key or when there is no save callback.
            if (Opts.OnSave == null || _keyPresses == 0) return;
            long now = _now();
            // SavedAt uses wall-clock time; every other time here comes from the session clock.
            Opts.OnSave(new SessionState
            {
                Typed = _typed,
                Units = new List<string>(_units),
                ElapsedMs = Elapsed,
                PausedMs = _pausedMs,
                Pauses = _pauses,
                Paused = _paused,
                KeyPresses = _keyPresses,
                Backspaces = _backspaces,
                RawKeys = _rawKeys,
                FurthestWord = _furthestWord,
                AtLimit = _atLimit,
                Timeline = new List<int>(_timeline),
                SavedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            });
        }

        private void Accepted()
        {
            TextChanged();
            // _furthestWord only grows, so deleting backwards never widens what the backspace
            // rules allow.
            _furthestWord = Math.Max(_furthestWord, CurrentWord(Js.SplitWords(_typed).Count));
            if (SoundOn) Click?.Invoke();
        }

        private void TextChanged()
        {
            // The text is rebuilt from all units on every change, so the engine renders the whole
            // buffer each time.
            var buffer = string.Concat(_units);
            _typed = Opts.Engine != null ? Opts.Engine.Render(buffer) : buffer;
            _shown = Opts.Engine?.Kind == EngineKind.KrutiDev ? KrutiDev.ToUnicode(_typed) : _typed;
            _box?.ShowText(_shown);
        }

        /// <summary>The index of the passage word being typed: a word is done once a space follows it.</summary>
        private int CurrentWord(int words)
        {
            // A word counts as done once whitespace follows it: "ab cd" is at word 1 and "ab cd "
            // at word 2.
            if (_typed.Length == 0) return 0;
            return Js.IsWs(_typed[_typed.Length - 1]) ? words : words - 1;
        }
    }
}
