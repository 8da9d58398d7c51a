using System;
using System.Collections.Generic;
using System.Linq;
using GT.Core.Learn;
using GT.Core.Text;
using Newtonsoft.Json.Linq;

namespace GT.Core.Games
{
    /// <summary>The arcade rules of Bubbles and WordTris: modes, new rounds, frames, presses and levels.</summary>
    public static class Arcade
    {
        /// <summary>Bubbles: three lives, a new level every 6 pops.</summary>
        public const int Lives = 3, PopsPerLevel = 6;

        /// <summary>WordTris: a pit of 10 rows, a new level every 3 words.</summary>
        public const int PitRows = 10, WordsPerLevel = 3;

        private const int Hues = 6;

        private static JObject Letters => GameData.Read("games-letters.json");
        private static JObject Words => GameData.Read("games-words.json");

        public static List<BubbleMode> BubblesModes => Letters["bubbles"].Select(m => new BubbleMode
        {
            Id = (string)m["id"],
            En = (string)m["en"],
            Hi = (string)m["hi"],
            NoteEn = (string)m["noteEn"],
            NoteHi = (string)m["noteHi"],
        }).ToList();

        public static List<(string Id, string En, string Hi, string EnD, string HiD)> WordTrisModes =>
            Words["modes"].Select(m => ((string)m["id"], (string)m["en"], (string)m["hi"], (string)m["enD"], (string)m["hiD"])).ToList();

        public static List<string> CommonWords => Words["common"].Select(w => (string)w).ToList();

        /// <summary>The starting boost from the levels of the last (up to 5) rounds: their average less one.</summary>
        public static int BoostFrom(List<int> lastLevels)
        {
            var last = (lastLevels ?? new List<int>()).Skip(Math.Max(0, (lastLevels?.Count ?? 0) - 5)).ToList();
            if (last.Count == 0) return 0;
            return Math.Max(0, (int)Math.Floor(last.Average()) - 1);
        }

        public static double AccuracyOf(BubblesState s) => Engine.AccuracyOf(s.Popped, s.Wrong);

        public static double AccuracyOf(WordTrisState s) => Engine.AccuracyOf(s.Keys, s.Wrong);

        // ---- Bubbles

        public static List<BubbleMode> BubblesModesFor(string lang)
        {
            var ids = Letters["bubbles"].Where(m => (string)m["lang"] == lang).Select(m => (string)m["id"]).ToList();
            return BubblesModes.Where(b => ids.Contains(b.Id)).ToList();
        }

        /// <summary>Tap modes pop bubbles with the mouse; their ids end in "tap".</summary>
        public static bool IsTapMode(string mode) => mode != null && mode.EndsWith("tap");

        /// <summary>
        /// The labels of a mode's bubbles and the key that pops each: on English the letter itself (Key null),
        /// on a Hindi keyboard its one key id. Letters this keyboard cannot type with one key are left out
        /// (tap modes keep them all).
        /// </summary>
        public static List<(string Ch, string Key)> BubblePool(string mode, string keyboard)
        {
            var m = Letters["bubbles"].FirstOrDefault(x => (string)x["id"] == mode);
            var pool = new List<(string Ch, string Key)>();
            if (m == null) return pool;
            bool tap = IsTapMode(mode);
            foreach (var ch in AtoZ.Letters((string)m["pool"]))
            {
                if (tap || keyboard == "qwerty" && (string)m["lang"] == "english")
                {
                    pool.Add((ch, null));
                    continue;
                }
                var units = LearnKeys.LineUnits(keyboard, ch, true);
                if (units != null && units.Count == 1 && units[0].Keys.Count == 1) pool.Add((ch, units[0].Keys[0].Id));
            }
            return pool;
        }

        public static BubblesState NewBubbles(string mode, int boost, List<(string Ch, string Key)> pool) => new BubblesState
        {
            Mode = mode,
            Level = 1,
            Boost = boost,
            Lives = Lives,
            Bubbles = new List<Bubble>(),
            Pool = pool,
            NextAt = 0.4,
        };

        /// <summary>One frame: bubbles rise and new ones come, faster and busier with each level; one reaching the top costs a life.</summary>
        public static List<BubblesEvent> Tick(BubblesState s, double dtSec, Func<double> rng)
        {
            var events = new List<BubblesEvent>();
            if (s.Lives <= 0) return events;
            s.T += dtSec;
            int pace = s.Level + s.Boost - 1;
            double rise = 0.08 + 0.012 * pace;
            foreach (var b in s.Bubbles.ToList())
            {
                b.Y += rise * dtSec;
                if (b.Y < 1) continue;
                s.Bubbles.Remove(b);
                s.Lives--;
                s.Combo = 0;
                events.Add(new BubblesEvent { Kind = "miss", X = b.X, Y = 1, Hue = b.Hue, Level = s.Level });
                if (s.Lives <= 0)
                {
                    s.Bubbles.Clear();
                    events.Add(new BubblesEvent { Kind = "over", Level = s.Level, Points = s.Points });
                    return events;
                }
            }
            int most = 3 + pace / 2;
            if (s.T >= s.NextAt && s.Bubbles.Count < most && s.Pool != null && s.Pool.Count > 0)
            {
                // A label already in the air is not sent again, so each key pops one bubble.
                var free = s.Pool.Where(p => !s.Bubbles.Any(b => b.Ch == p.Ch)).ToList();
                if (free.Count > 0)
                {
                    var pick = free[Math.Min(free.Count - 1, (int)(rng() * free.Count))];
                    s.Bubbles.Add(new Bubble
                    {
                        Id = ++s.LastId,
                        X = 0.05 + rng() * 0.9,
                        Y = 0,
                        Wob = rng() * Math.PI * 2,
                        Hue = s.LastId % Hues,
                        Ch = pick.Ch,
                        Key = pick.Key,
                    });
                }
                s.NextAt = s.T + Math.Max(0.45, 1.6 - 0.08 * pace);
            }
            return events;
        }

        /// <summary>A typed letter (English) or key id (Hindi): pops the highest bubble it matches, else counts as wrong.</summary>
        public static List<BubblesEvent> Press(BubblesState s, string chOrKeyId)
        {
            if (s.Lives <= 0) return new List<BubblesEvent>();
            var hit = s.Bubbles
                .Where(b => b.Key != null ? b.Key == chOrKeyId : string.Equals(b.Ch, chOrKeyId, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(b => b.Y)
                .FirstOrDefault();
            return hit != null ? Pop(s, hit) : Miss(s);
        }

        public static List<BubblesEvent> Tap(BubblesState s, int bubbleId)
        {
            if (s.Lives <= 0) return new List<BubblesEvent>();
            var hit = s.Bubbles.FirstOrDefault(b => b.Id == bubbleId);
            return hit != null ? Pop(s, hit) : Miss(s);
        }

        /// <summary>A click that hit no bubble.</summary>
        public static List<BubblesEvent> Stray(BubblesState s) => s.Lives <= 0 ? new List<BubblesEvent>() : Miss(s);

        private static List<BubblesEvent> Pop(BubblesState s, Bubble b)
        {
            s.Bubbles.Remove(b);
            s.Popped++;
            s.Combo++;
            s.BestCombo = Math.Max(s.BestCombo, s.Combo);
            int points = 10 * s.Level + 5 * (s.Combo - 1);
            s.Points += points;
            var events = new List<BubblesEvent> { new BubblesEvent { Kind = "pop", X = b.X, Y = b.Y, Hue = b.Hue, Points = points, Combo = s.Combo, Level = s.Level } };
            if (s.Popped % PopsPerLevel == 0)
            {
                s.Level++;
                events.Add(new BubblesEvent { Kind = "level", Level = s.Level });
            }
            return events;
        }

        private static List<BubblesEvent> Miss(BubblesState s)
        {
            s.Wrong++;
            s.Combo = 0;
            return new List<BubblesEvent> { new BubblesEvent { Kind = "wrong", Level = s.Level } };
        }

        // ---- WordTris

        public static List<(string Id, string En, string Hi, string EnD, string HiD)> WordTrisModesFor(string lang) =>
            Words["modes"].Where(m => (string)m["lang"] == lang)
                .Select(m => ((string)m["id"], (string)m["en"], (string)m["hi"], (string)m["enD"], (string)m["hiD"])).ToList();

        public static WordTrisState NewWordTris(string mode, int boost) => new WordTrisState
        {
            Level = 1,
            Boost = boost,
            Stack = new List<Block>(),
            Falling = new List<Block>(),
            NextAt = 0.5,
        };

        /// <summary>The common Hindi words as cards of this keyboard (its keys per step); words it cannot type are left out.</summary>
        public static List<Card> CommonHindiCards(string keyboard) =>
            Words["commonHi"].Select(w => CardFor((string)w, keyboard)).Where(c => c != null).ToList();

        /// <summary>
        /// An exam deck: the mode's exam words with the words of that language's vocab deck and race tracks,
        /// each once, as cards of this keyboard.
        /// </summary>
        public static List<Card> WordTrisDeck(string mode, string keyboard)
        {
            var m = Words["modes"].FirstOrDefault(x => (string)x["id"] == mode);
            if (m == null || m["exam"] == null) return new List<Card>();
            var lang = (string)m["lang"];
            var words = m["exam"].Select(w => (string)w)
                .Concat(Vocab.Load(lang).SelectMany(i => Js.SplitWords(i.L)))
                .Concat(Race.Tracks(lang).SelectMany(t => Js.SplitWords(t.Text)))
                .Select(w => w.Trim(Punctuation))
                .Select(w => lang == "english" ? w.ToLowerInvariant() : w)
                .Where(w => Js.CodePointCount(w) >= 2 && w.All(c => char.IsLetter(c) || char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.NonSpacingMark || char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.SpacingCombiningMark))
                .Distinct();
            return words.Select(w => lang == "english" ? (keyboard == "qwerty" ? Card.Of(w) : null) : CardFor(w, keyboard)).Where(c => c != null).ToList();
        }

        /// <summary>
        /// One frame: falling words drop (faster with each level) and land on the stack; new words come from
        /// the deck, each starting with a key no other word in the pit starts with, longer with each level.
        /// The round is over when the stack fills the pit.
        /// </summary>
        public static List<WordTrisEvent> Tick(WordTrisState s, double dt, List<Card> deck, Func<double> rng)
        {
            var events = new List<WordTrisEvent>();
            if (s.Over) return events;
            s.T += dt;
            int pace = s.Level + s.Boost - 1;
            double fall = 0.9 + 0.15 * pace;
            foreach (var b in s.Falling.OrderByDescending(x => x.Y).ToList())
            {
                b.Y += fall * dt;
                double floor = PitRows - 1 - s.Stack.Count;
                if (b.Y < floor) continue;
                b.Y = floor;
                s.Falling.Remove(b);
                s.Stack.Add(b);
                events.Add(new WordTrisEvent { Kind = "land", Id = b.Id, Level = s.Level });
                if (s.Stack.Count >= PitRows)
                {
                    s.Over = true;
                    s.Lock = null;
                    s.Typed = 0;
                    events.Add(new WordTrisEvent { Kind = "over", Level = s.Level, Points = s.Points });
                    return events;
                }
            }
            if (s.T >= s.NextAt && deck != null && deck.Count > 0)
            {
                var taken = new HashSet<string>(Blocks(s).Select(b => KeysOf(b)[0]));
                var fit = deck.Where(c => c.Keys.Count > 0 && !taken.Contains(c.Keys[0])).ToList();
                int longest = 3 + pace;
                var sized = fit.Where(c => c.Keys.Count <= longest).ToList();
                if (sized.Count > 0) fit = sized;
                if (fit.Count > 0)
                {
                    var card = fit[Math.Min(fit.Count - 1, (int)(rng() * fit.Count))];
                    s.Falling.Add(new Block { Id = ++s.LastId, Word = card.Word, Card = card, Hue = s.LastId % Hues, X = rng(), Y = -1 });
                }
                s.NextAt = s.T + Math.Max(1.2, 3.6 - 0.2 * pace);
            }
            return events;
        }

        /// <summary>
        /// A typed key: with no word locked, the first key of a word locks it; then each right key (or a key
        /// that types <paramref name="forced"/> steps at once) moves on, and the last clears the word.
        /// </summary>
        public static List<WordTrisEvent> Press(WordTrisState s, string ch, int forced)
        {
            var events = new List<WordTrisEvent>();
            if (s.Over || string.IsNullOrEmpty(ch)) return events;
            var key = ch.Length == 1 ? ch.ToLowerInvariant() : ch;
            var all = Blocks(s);
            var locked = s.Lock is int id ? all.FirstOrDefault(b => b.Id == id) : null;
            if (locked == null)
            {
                var pick = all.Where(b => KeysOf(b)[0] == key)
                    .OrderByDescending(b => s.Stack.Contains(b) ? PitRows + 1 : b.Y)
                    .FirstOrDefault();
                if (pick == null) return Wrong(s, null);
                s.Lock = pick.Id;
                s.Typed = 1;
                s.Slipped = false;
                s.Keys++;
                events.Add(new WordTrisEvent { Kind = "lock", Id = pick.Id, Typed = 1, Level = s.Level });
                locked = pick;
            }
            else
            {
                var keys = KeysOf(locked);
                int steps = keys[s.Typed] == key ? 1 : forced > 1 ? forced : 0;
                if (steps == 0) return Wrong(s, locked.Id);
                s.Typed = Math.Min(keys.Count, s.Typed + steps);
                s.Keys++;
                events.Add(new WordTrisEvent { Kind = "letter", Id = locked.Id, Typed = s.Typed, Level = s.Level });
            }
            if (s.Typed >= KeysOf(locked).Count) events.AddRange(Clear(s, locked));
            return events;
        }

        /// <summary>Lets go of the locked word.</summary>
        public static List<WordTrisEvent> Release(WordTrisState s)
        {
            if (!s.Lock.HasValue) return new List<WordTrisEvent>();
            var id = s.Lock;
            s.Lock = null;
            s.Typed = 0;
            return new List<WordTrisEvent> { new WordTrisEvent { Kind = "release", Id = id, Level = s.Level } };
        }

        /// <summary>The stacked words, then the falling ones.</summary>
        public static List<Block> Blocks(WordTrisState s) => s.Stack.Concat(s.Falling).ToList();

        /// <summary>The word split where the typed steps end: the whole letters typed, and the rest.</summary>
        public static (string Done, string Left) SplitTyped(Block b, int typed)
        {
            var cuts = b.Card?.Cuts;
            int at = cuts == null ? Math.Min(typed, b.Word.Length) : cuts[Math.Max(0, Math.Min(typed, cuts.Count - 1))];
            return (b.Word.Substring(0, at), b.Word.Substring(at));
        }

        /// <summary>One key per step: the letter on English, the key id on a Hindi keyboard.</summary>
        public static List<string> KeysOf(Block b) => b.Card?.Keys ?? Js.CodePoints(b.Word).ToList();

        private static List<WordTrisEvent> Clear(WordTrisState s, Block b)
        {
            s.Stack.Remove(b);
            s.Falling.Remove(b);
            s.Lock = null;
            s.Typed = 0;
            s.Cleared++;
            s.Streak = s.Slipped ? 0 : s.Streak + 1;
            s.BestStreak = Math.Max(s.BestStreak, s.Streak);
            int points = 10 * KeysOf(b).Count + (s.Slipped ? 0 : 5 * (s.Streak - 1));
            s.Points += points;
            var events = new List<WordTrisEvent> { new WordTrisEvent { Kind = "clear", Id = b.Id, Streak = s.Streak, Points = points, Level = s.Level } };
            if (s.Cleared % WordsPerLevel == 0)
            {
                s.Level++;
                events.Add(new WordTrisEvent { Kind = "level", Level = s.Level });
            }
            return events;
        }

        private static List<WordTrisEvent> Wrong(WordTrisState s, int? id)
        {
            s.Wrong++;
            s.Streak = 0;
            s.Slipped = true;
            return new List<WordTrisEvent> { new WordTrisEvent { Kind = "wrong", Id = id, Streak = 0, Level = s.Level } };
        }

        /// <summary>A Hindi word as a card of this keyboard: its key ids and, per step count, the letters done.</summary>
        internal static Card CardFor(string word, string keyboard)
        {
            var units = LearnKeys.LineUnits(keyboard, word, false);
            if (units == null || units.Count == 0) return null;
            var card = new Card { Word = word, Keys = new List<string>(), Cuts = new List<int> { 0 } };
            int done = 0;
            foreach (var unit in units)
            {
                for (int i = 0; i < unit.Keys.Count; i++)
                {
                    card.Keys.Add(unit.Keys[i].Id);
                    card.Cuts.Add(i == unit.Keys.Count - 1 ? done + unit.Text.Length : done);
                }
                done += unit.Text.Length;
            }
            return card;
        }

        private static readonly char[] Punctuation = ".,;:!?'\"()-।".ToCharArray();
    }

    /// <summary>One Bubbles mode: what the bubbles carry, with its names and notes in English and Hindi.</summary>
    public class BubbleMode
    {
        public string Id;
        public string En;
        public string Hi;
        public string NoteEn;
        public string NoteHi;
    }
}
