/*
 * Loads the course content from the embedded learn.json once and builds from it the lines a
 * learner types. Each course gets its own copy of the shared unit path, and the pass rules are
 * stored against that course's own lesson objects. LessonLines takes the language's word or
 * sentence pool and keeps only the items that Fits allows for the keys in play. It then fills a
 * timed lesson up to a word count, builds key-group drills, picks sentences or strings random
 * words into lines. Every choice comes from a SeededRandom built from the course, the lesson and a
 * seed text, so the same inputs give the same lines. WeakLines and PlacementText use the same
 * Typeable, Group, Fill and WrapText helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GT.Core.Learn
{
    /// <summary>The bundled course content: courses, levels, lesson lines, pass rules, FAQs and hand art.</summary>
    public static class Courses
    {
        /// <summary>
        /// The number of words or drill groups in each random line, drill line and weak-key line.
        /// </summary>
        private const int LineWords = 6;
        /// <summary>
        /// The most characters in a wrapped line, used for timed lessons, text lessons and the
        /// placement test.
        /// </summary>
        private const int WrapWidth = 44;

        /// <summary>
        /// Load runs once, on the first read of Data.Value through any member, and every later call
        /// shares the same Content; Lazy&lt;T&gt; in its default mode also makes concurrent first
        /// reads wait for that single load.
        /// </summary>
        private static readonly Lazy<Content> Data = new Lazy<Content>(Load);

        public static IReadOnlyList<Course> All => Data.Value.Courses;

        public static IReadOnlyList<Level> Levels => Data.Value.Levels;

        public static HandArt Hands => Data.Value.Hands;

        public static Course ById(string id)
        {
            // Returns null when no course has that id.
            return All.FirstOrDefault(c => c.Id == id);
        }

        public static int LevelOf(Unit unit)
        {
            return unit.Level;
        }

        /// <summary>The level a lesson closes (it is the last lesson of that level's last unit), else null.</summary>
        public static int? LevelEndOf(Course course, string lessonId)
        {
            // Units are scanned in order, and the first unit whose last lesson has the id decides.
            // With unit levels [1, 1, 2], the last lesson of unit 0 gives null because unit 1 is
            // still level 1, and the last lesson of unit 1 gives 1.
            for (int i = 0; i < course.Units.Count; i++)
            {
                Unit unit = course.Units[i];
                if (unit.Lessons.Count == 0 || unit.Lessons[unit.Lessons.Count - 1].Id != lessonId) continue;
                bool levelEnds = i == course.Units.Count - 1 || course.Units[i + 1].Level != unit.Level;
                return levelEnds ? unit.Level : (int?)null;
            }
            return null;
        }

        public static IEnumerable<LessonRef> AllLessons(Course course)
        {
            // Next runs across unit boundaries and is null only for the course's final lesson; the
            // pairs are yielded lazily on each enumeration.
            List<Lesson> lessons = course.Units.SelectMany(u => u.Lessons).ToList();
            for (int i = 0; i < lessons.Count; i++)
                yield return new LessonRef { Lesson = lessons[i], Next = i + 1 < lessons.Count ? lessons[i + 1] : null };
        }

        public static LessonRef FindLesson(Course course, string lessonId)
        {
            // Null when no lesson in the course has the id.
            return AllLessons(course).FirstOrDefault(r => r.Lesson.Id == lessonId);
        }

        /// <summary>
        /// The lines to type in a lesson. The same seed gives the same lines: "" for the lesson's fixed
        /// lines, another seed (the timed lessons pass "/" + the time) for fresh ones.
        /// </summary>
        public static List<string> LessonLines(Course course, Lesson lesson, string seed)
        {
            if (lesson.Kind == "intro") return new List<string>();
            // The course and lesson ids always lead the seed text, so an empty seed gives a lesson
            // its fixed lines and any other seed gives a different but repeatable set.
            var random = new SeededRandom(course.Id + "/" + lesson.Id + seed);
            bool onePress = lesson.Pool == "onePress";
            // A lesson not found in any unit counts as level 1.
            int level = UnitOf(course, lesson)?.Level ?? 1;
            // Level 1 keeps to the keys taught so far; later levels use the whole keyboard.
            HashSet<string> taught = level == 1 ? new HashSet<string>(KeysUpTo(course, lesson)) : null;
            List<string> words = Typeable(course, Data.Value.Words[course.Language], taught, onePress);

            // Timed lessons are filled up to the words their time needs. Text lessons try whole
            // sentences first and fall back to words when no sentence fits the keys.
            if (lesson.TimeSec != null)
            {
                double need = LearnPath.WordsNeeded(lesson);
                if (lesson.Kind == "text")
                {
                    List<string> texts = Typeable(course, Data.Value.Texts[course.Language], taught, onePress);
                    if (texts.Count > 0) return WrapText(Fill(texts, need, random), WrapWidth);
                }
                return WrapText(Fill(words, need, random), WrapWidth);
            }
            if (lesson.Kind == "keys")
                return DrillLines(course, lesson, random, onePress);
            if (lesson.Kind == "text")
            {
                List<string> texts = Typeable(course, Data.Value.Texts[course.Language], taught, onePress);
                if (texts.Count > 0) return WrapText(Shuffled(texts, random).Take(3).ToList(), WrapWidth);
            }
            // With fewer than three usable words a word line would repeat too much, so the lesson
            // gets key-group drills instead.
            if (words.Count < 3) return DrillLines(course, lesson, random, onePress);
            // Test lessons get five lines and the others four, each of LineWords words drawn with
            // repeats allowed.
            int lines = lesson.Kind == "test" ? 5 : 4;
            return Enumerable.Range(0, lines)
                .Select(_ => string.Join(" ", Enumerable.Range(0, LineWords).Select(__ => words[random.Next(words.Count)])))
                .ToList();
        }

        /// <summary>The key ids taught by the lessons the learner has passed.</summary>
        public static IEnumerable<string> KeysOfPassed(Course course, Func<string, bool> passed)
        {
            // Distinct keeps the first occurrence of each key id, in course order.
            return course.Units.SelectMany(u => u.Lessons)
                .Where(l => l.Keys != null && passed(l.Id))
                .SelectMany(l => l.Keys)
                .Distinct();
        }

        /// <summary>Drill lines that stress the weak keys, made only of keys in the pool; empty when none can be made.</summary>
        public static List<string> WeakLines(Course course, List<string> weakKeys, ISet<string> pool, string seed)
        {
            var random = new SeededRandom(seed);
            // When none of the weak keys types a visible character, no lines can be made.
            List<string> weak = CapsOf(course, weakKeys);
            if (weak.Count == 0) return new List<string>();
            // Words are drawn from the pool that contain at least one weak character.
            List<string> words = Typeable(course, Data.Value.Words[course.Language], pool, false)
                .Where(w => weak.Any(ch => w.Contains(ch))).ToList();
            List<string> others = CapsOf(course, pool);
            var lines = new List<string>();
            for (int i = 0; i < 4; i++)
            {
                var items = new List<string>();
                for (int j = 0; j < LineWords; j++)
                {
                    // Odd positions take a word when one exists. Even positions, and every
                    // position when no word exists, take a group of weak characters mixed with
                    // pool characters. Items that fail Fits are dropped, so a line can be shorter
                    // than LineWords, and an empty line is skipped.
                    string item = words.Count > 0 && j % 2 == 1
                        ? words[random.Next(words.Count)]
                        : Group(weak, others, random);
                    if (Fits(course, item, pool, false)) items.Add(item);
                }
                if (items.Count > 0) lines.Add(string.Join(" ", items));
            }
            return lines;
        }

        /// <summary>Joins the parts and wraps them into lines of at most <paramref name="width"/> characters.</summary>
        public static List<string> WrapText(List<string> parts, int width)
        {
            var lines = new List<string>();
            var line = new StringBuilder();
            // Words are never broken. With a width of 44, a 40-character line followed by a 5-word
            // word needs 40 + 1 + 5 = 46, so the word starts a new line, and a word longer than
            // the width sits alone on its line.
            foreach (string word in string.Join(" ", parts).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.Length > 0 && line.Length + 1 + word.Length > width)
                {
                    lines.Add(line.ToString());
                    line.Clear();
                }
                if (line.Length > 0) line.Append(' ');
                line.Append(word);
            }
            if (line.Length > 0) lines.Add(line.ToString());
            return lines;
        }

        /// <summary>The accuracy (%) and speed (WPM, 0 = accuracy only) a run needs to pass the lesson.</summary>
        public static (double MinAcc, double MinWpm) PassRule(Lesson lesson)
        {
            // Intro lessons and the placement test pass at any accuracy and speed. Lessons with no
            // stored rule need 90% accuracy and have no speed floor.
            if (lesson.Kind == "intro" || lesson.Id == "placement") return (0, 0);
            return Data.Value.Rules.TryGetValue(lesson, out var rule) ? rule : (90, 0);
        }

        public static IEnumerable<Faq> Faqs(Course course)
        {
            // The course's own FAQs come first, then the shared ones.
            return Data.Value.CourseFaqs[course.Id].Concat(Data.Value.Faqs);
        }

        internal static Unit UnitOf(Course course, Lesson lesson)
        {
            return course.Units.FirstOrDefault(u => u.Lessons.Any(l => l.Id == lesson.Id));
        }

        /// <summary>Lines of the placement test: the course's sentences in a fixed order, enough for its time.</summary>
        internal static List<string> PlacementText(Course course, Lesson placement)
        {
            // A null key set accepts items typed with any key, and the fixed seed keeps the order
            // the same on every call.
            List<string> texts = Typeable(course, Data.Value.Texts[course.Language], null, false);
            return WrapText(Fill(texts, LearnPath.WordsNeeded(placement), new SeededRandom(course.Id + "/placement")), WrapWidth);
        }

        /// <summary>
        /// Includes the keys of the upTo lesson itself; if that lesson is never reached, the keys
        /// of every lesson are returned.
        /// </summary>
        private static List<string> KeysUpTo(Course course, Lesson upTo)
        {
            var keys = new List<string>();
            foreach (Lesson lesson in course.Units.SelectMany(u => u.Lessons))
            {
                if (lesson.Keys != null) keys.AddRange(lesson.Keys);
                if (lesson.Id == upTo.Id) break;
            }
            return keys;
        }

        /// <summary>What the keys type on the course keyboard (Space left out).</summary>
        private static List<string> CapsOf(Course course, IEnumerable<string> keys)
        {
            // Key ids are compared with any trailing '+' trimmed, so both forms of Space are left
            // out; blank caps and duplicates are dropped.
            return keys.Where(k => k.TrimEnd('+') != "Space")
                .Select(k => LearnKeys.KeyCap(course.Keyboard, k).Char)
                .Where(cap => !string.IsNullOrWhiteSpace(cap))
                .Distinct()
                .ToList();
        }

        /// <summary>The items the course keyboard types with the given keys only (null: any).</summary>
        private static List<string> Typeable(Course course, List<string> items, ISet<string> keys, bool onePress)
        {
            return items.Where(item => Fits(course, item, keys, onePress)).Distinct().ToList();
        }

        /// <summary>
        /// Whether the item's keys are all among the given ones (null: any) and each unit shows exactly what its keys
        /// type: signs strung together at random can read otherwise than the keys the unit asks for.
        /// </summary>
        private static bool Fits(Course course, string item, ISet<string> keys, bool onePress)
        {
            // A null from LineUnits means the item cannot be split into units, so it never fits.
            List<TextUnit> units = LearnKeys.LineUnits(course.Keyboard, item, onePress);
            return units != null && units.All(u =>
                (keys == null || u.Keys.All(k => keys.Contains(k.Id)))
                && LearnKeys.Typed(course.Keyboard, u.Keys) == u.Text);
        }

        private static List<string> DrillLines(Course course, Lesson lesson, SeededRandom random, bool onePress)
        {
            // A lesson that brings no new keys drills from everything taught so far.
            List<string> fresh = CapsOf(course, lesson.Keys ?? new List<string>());
            var taught = new HashSet<string>(KeysUpTo(course, lesson));
            List<string> known = CapsOf(course, taught);
            if (fresh.Count == 0) fresh = known;
            var lines = new List<string>();
            for (int i = 0; i < 4; i++)
            {
                var groups = new List<string>();
                for (int j = 0; j < LineWords; j++)
                {
                    string group = Group(fresh, known, random);
                    // Groups that do not type back exactly as shown, or need keys not yet taught,
                    // are dropped.
                    if (Fits(course, group, taught, onePress)) groups.Add(group);
                }
                if (groups.Count > 0) lines.Add(string.Join(" ", groups));
            }
            return lines;
        }

        /// <summary>A drill group of 2 to 4 characters, mostly from the main ones, some from the others.</summary>
        private static string Group(List<string> main, List<string> others, SeededRandom random)
        {
            // The length is 2, 3 or 4. When there are other characters, each character has a 3 in
            // 10 chance of coming from them.
            int length = 2 + random.Next(3);
            var group = new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                List<string> from = others.Count > 0 && random.Next(10) < 3 ? others : main;
                group.Append(from[random.Next(from.Count)]);
            }
            return group.ToString();
        }

        /// <summary>Items in a seeded order, repeated until they hold the words needed.</summary>
        private static List<string> Fill(List<string> items, double wordsNeeded, SeededRandom random)
        {
            var parts = new List<string>();
            int words = 0;
            // Whole shuffled passes repeat, and the fill stops partway through a pass once the
            // count is reached. With items of 4 words and a need of 10, the count goes 4, 8, 12,
            // so three items are taken. An empty item list gives an empty result.
            while (items.Count > 0 && words < wordsNeeded)
            {
                foreach (string item in Shuffled(items, random))
                {
                    parts.Add(item);
                    words += item.Split(' ').Length;
                    if (words >= wordsNeeded) break;
                }
            }
            return parts;
        }

        private static List<string> Shuffled(List<string> items, SeededRandom random)
        {
            // A Fisher–Yates shuffle on a copy, so the caller's list keeps its order.
            List<string> list = items.ToList();
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
            return list;
        }

        private static Content Load()
        {
            JObject root;
            using (Stream stream = typeof(Courses).Assembly.GetManifestResourceStream("GT.Core.learn.json"))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
                root = JObject.Parse(reader.ReadToEnd());

            var content = new Content
            {
                Levels = root["levels"].ToObject<List<Level>>(),
                Hands = root["hands"].ToObject<HandArt>(),
                Faqs = root["faqs"].ToObject<List<Faq>>(),
                Words = root["words"].ToObject<Dictionary<string, List<string>>>(),
                Texts = root["texts"].ToObject<Dictionary<string, List<string>>>(),
            };
            foreach (JObject c in root["courses"])
            {
                Course course = c.ToObject<Course>();
                course.Units = new List<Unit>();
                // Every course follows the same path of units, each with lesson objects of its own.
                foreach (JObject u in root["units"])
                {
                    Unit unit = u.ToObject<Unit>();
                    for (int i = 0; i < unit.Lessons.Count; i++)
                    {
                        JToken rule = u["lessons"][i];
                        // A lesson entry with no "acc" stores no rule, so PassRule falls back to
                        // its default.
                        if (rule["acc"] == null) continue;
                        // The "wpm" array holds two speeds: index 1 for Hindi courses and index 0
                        // for all others.
                        double wpm = (double)rule["wpm"][course.Language == "hindi" ? 1 : 0];
                        content.Rules[unit.Lessons[i]] = ((double)rule["acc"], wpm);
                    }
                    course.Units.Add(unit);
                }
                content.Courses.Add(course);
                content.CourseFaqs[course.Id] = c["faqs"].ToObject<List<Faq>>();
            }
            return content;
        }

        private class Content
        {
            public List<Course> Courses = new List<Course>();
            public List<Level> Levels;
            public HandArt Hands;
            public List<Faq> Faqs;
            public Dictionary<string, List<Faq>> CourseFaqs = new Dictionary<string, List<Faq>>();
            public Dictionary<string, List<string>> Words;
            public Dictionary<string, List<string>> Texts;
            public Dictionary<Lesson, (double, double)> Rules = new Dictionary<Lesson, (double, double)>();
        }

        /// <summary>A small random number source that gives the same numbers for the same seed text.</summary>
        private class SeededRandom
        {
            private uint _state;

            public SeededRandom(string seed)
            {
                // The seed text is hashed with 32-bit FNV-1a, starting from the offset basis and
                // multiplying by the FNV prime for each character.
                _state = 2166136261;
                foreach (char ch in seed)
                {
                    _state ^= ch;
                    _state *= 16777619;
                }
                // A zero state would make the xorshift steps return zero forever, so it is
                // replaced by 1.
                if (_state == 0) _state = 1;
            }

            public int Next(int max)
            {
                // A 32-bit xorshift step with shifts 13, 17 and 5. The result is the state modulo
                // max, so max must be positive.
                _state ^= _state << 13;
                _state ^= _state >> 17;
                _state ^= _state << 5;
                return (int)(_state % (uint)max);
            }
        }
    }
}
