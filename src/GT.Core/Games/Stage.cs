using System.Collections.Generic;
using System.Linq;
using GT.Core.Learn;

namespace GT.Core.Games
{
    /// <summary>The place of the wanted unit on a game stage: its row, its unit in that row and the key step in that unit.</summary>
    public struct Cursor
    {
        public int Row;
        public int Unit;
        public int Step;
    }

    /// <summary>What one press did on a game stage.</summary>
    public enum StageEvent
    {
        None,
        Hit,
        Miss,
        Mishit,
        Wrong,
        Won
    }

    /// <summary>A finished run on a game stage, as handed to the game that started it.</summary>
    public class StageDone
    {
        public double Seconds;
        public double FinishMs;
        public List<Press> Presses;
        public List<double> DoneAt;
        public List<(string RowId, bool Clean)> Rows;
        public List<Row> TextRows;
        public Cursor Cursor;
        public int Backspaces;
    }

    /// <summary>One press on a game stage, with the unit it was typed at and whether Backspace took it back.</summary>
    public class StagePress : Press
    {
        public int Row;
        public int Unit;
        public bool Erased;
        /// <summary>A Space pressed inside a word: the rest of the word was left out.</summary>
        public bool Cut;
    }

    /// <summary>The rules engine of the shared game stage: judges each press against the rows to type.</summary>
    public class StageCore
    {
        /// <summary>The time added to the finish for each letter left wrong.</summary>
        public const double PenaltyMs = 1000;

        private readonly string _keyboard;
        private readonly bool _free;
        private readonly int? _timeSec;
        private readonly HashSet<string> _bad = new HashSet<string>();
        private readonly HashSet<string> _fixed = new HashSet<string>();
        private readonly List<double> _doneAt = new List<double>();
        private int _backspaces;

        public StageCore(string keyboard, List<Row> rows, bool free, int? timeSec)
        {
            _keyboard = keyboard;
            _free = free;
            _timeSec = timeSec;
            Rows = rows ?? new List<Row>();
            Presses = new List<Press>();
            Cur = SkipEmpty(new Cursor());
        }

        public System.Func<List<Row>> More { get; set; }

        public List<Row> Rows { get; private set; }

        public Cursor Cur { get; private set; }

        public List<Press> Presses { get; private set; }

        public StageDone Done { get; private set; }

        public double? EndAt { get; private set; }

        public bool Ended => EndAt.HasValue || Done != null;

        /// <summary>
        /// Judges one press. Strict mode waits for the wanted key (a wrong one is a Miss); free mode moves
        /// on past a wrong letter and remembers it (Wrong), and a Space inside a word leaves the rest of the
        /// word out (Mishit). Won when the last unit is typed.
        /// </summary>
        public StageEvent Key(string keyId, bool space, double tMs)
        {
            if (Ended || Cur.Row >= Rows.Count) return StageEvent.None;
            var c = Cur;
            var unit = Rows[c.Row].Units[c.Unit];
            var want = unit.Keys[c.Step].Id;
            var press = new StagePress { Want = want, Got = keyId, T = tMs, Row = c.Row, Unit = c.Unit };

            int steps = keyId == want ? 1 : LearnKeys.ShortcutSteps(_keyboard, keyId, unit.Keys, c.Step);
            if (steps > 0)
            {
                // A key that types several steps at once is judged as the key it is.
                if (steps > 1) press.Want = keyId;
                Presses.Add(press);
                c.Step += steps;
                if (c.Step < unit.Keys.Count)
                {
                    Cur = c;
                    return StageEvent.Hit;
                }
                return UnitDone(c, tMs);
            }

            if (!_free)
            {
                Presses.Add(press);
                return StageEvent.Miss;
            }

            if (space && unit.Text != " ")
            {
                // A Space at the start of a word is ignored; inside a word it leaves the rest out.
                if (c.Step == 0 && AtWordStart(c)) return StageEvent.None;
                press.Cut = true;
                Presses.Add(press);
                var at = c;
                while (at.Row < Rows.Count && Rows[at.Row].Units[at.Unit].Text != " ")
                {
                    _bad.Add(at.Row + ":" + at.Unit);
                    _doneAt.Add(tMs);
                    at = Next(at);
                }
                if (at.Row >= Rows.Count)
                {
                    Cur = at;
                    return End(tMs);
                }
                return UnitDone(at, tMs) == StageEvent.Won ? StageEvent.Won : StageEvent.Mishit;
            }

            Presses.Add(press);
            _bad.Add(c.Row + ":" + c.Unit);
            return UnitDone(c, tMs) == StageEvent.Won ? StageEvent.Won : StageEvent.Wrong;
        }

        /// <summary>Backspace in free mode: takes back the last unit (with Ctrl, the last word). True when something changed.</summary>
        public bool Erase(bool ctrl)
        {
            if (!_free || Ended) return false;
            _backspaces++;
            var c = Cur;
            bool changed = false;
            if (c.Step > 0)
            {
                EraseUnit(c);
                c.Step = 0;
                changed = true;
            }
            if (!changed || ctrl)
            {
                bool inWord = false;
                for (var back = Previous(c); back != null; back = Previous(c))
                {
                    bool isSpace = Rows[back.Value.Row].Units[back.Value.Unit].Text == " ";
                    if (ctrl && inWord && isSpace) break;
                    c = back.Value;
                    EraseUnit(c);
                    if (_doneAt.Count > 0) _doneAt.RemoveAt(_doneAt.Count - 1);
                    changed = true;
                    inWord |= !isSpace;
                    if (!ctrl) break;
                }
            }
            Cur = c;
            return changed;
        }

        /// <summary>The finished run: raw time, and the finish with the penalty for the letters left wrong. Null before any press.</summary>
        public StageDone Finish(double atMs)
        {
            if (Done != null) return Done;
            if (Presses.Count == 0) return null;
            double end = EndAt ?? atMs;
            var rows = new List<(string RowId, bool Clean)>();
            for (int r = 0; r < Cur.Row && r < Rows.Count; r++)
                rows.Add((Rows[r].Id, !Presses.OfType<StagePress>().Any(p => p.Row == r && p.Got != p.Want)));
            Done = new StageDone
            {
                Seconds = end / 1000,
                FinishMs = end + _bad.Count * PenaltyMs,
                Presses = Presses.ToList(),
                DoneAt = _doneAt.ToList(),
                Rows = rows,
                TextRows = Rows.ToList(),
                Cursor = Cur,
                Backspaces = _backspaces,
            };
            return Done;
        }

        /// <summary>The typed share of the text, 0 to 1.</summary>
        public double Share()
        {
            int total = Rows.Sum(r => r.Units.Count);
            if (total == 0 || Cur.Row >= Rows.Count) return 1;
            int done = Rows.Take(Cur.Row).Sum(r => r.Units.Count) + Cur.Unit;
            return (double)done / total;
        }

        /// <summary>The units left wrong and those fixed after a slip, as "row:unit".</summary>
        public (HashSet<string> Bad, HashSet<string> Fixed)? Marks() => (_bad, _fixed);

        private StageEvent UnitDone(Cursor c, double tMs)
        {
            _doneAt.Add(tMs);
            var next = Next(c);
            if (_timeSec.HasValue && More != null && next.Row >= Rows.Count - 2)
            {
                var more = More();
                if (more != null) Rows.AddRange(more.Where(r => r != null));
            }
            Cur = SkipEmpty(next);
            return Cur.Row >= Rows.Count ? End(tMs) : StageEvent.Hit;
        }

        private StageEvent End(double tMs)
        {
            EndAt = tMs;
            return StageEvent.Won;
        }

        private void EraseUnit(Cursor c)
        {
            var key = c.Row + ":" + c.Unit;
            if (_bad.Remove(key)) _fixed.Add(key);
            foreach (var p in Presses.OfType<StagePress>().Where(p => p.Row == c.Row && p.Unit == c.Unit)) p.Erased = true;
        }

        private bool AtWordStart(Cursor c)
        {
            var back = Previous(c);
            return back == null || Rows[back.Value.Row].Units[back.Value.Unit].Text == " ";
        }

        private Cursor Next(Cursor c)
        {
            c.Step = 0;
            c.Unit++;
            return SkipEmpty(c);
        }

        private Cursor SkipEmpty(Cursor c)
        {
            while (c.Row < Rows.Count && c.Unit >= Rows[c.Row].Units.Count)
            {
                c.Row++;
                c.Unit = 0;
            }
            return c;
        }

        private Cursor? Previous(Cursor c)
        {
            c.Step = 0;
            if (c.Unit > 0)
            {
                c.Unit--;
                return c;
            }
            for (int r = c.Row - 1; r >= 0; r--)
                if (Rows[r].Units.Count > 0) return new Cursor { Row = r, Unit = Rows[r].Units.Count - 1 };
            return null;
        }
    }
}
