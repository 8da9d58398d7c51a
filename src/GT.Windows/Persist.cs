/*
 * Keeps the app's local state as one JSON file per name in the data directory, with every store
 * going through the generic Read, which falls back to a default, and Write, which replaces the
 * file through a temp file. Read remembers names whose files exist but failed to load, and Write
 * refuses those names so a fallback value is never saved over them. Content that is not JSON is
 * first copied aside as .bad, after which the name can be written anew. Settings and learn
 * progress are cached in static fields after their first read. The other stores are read, changed
 * and written back on each call, and history, details, game runs and practice runs are trimmed to
 * fixed counts as entries are added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GT.Core.Games;
using GT.Core.Learn;
using GT.Core.Models;
using GT.Core.Typing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GT.Windows
{
    /// <summary>Single-user local store — no origins, no quota,
    /// no schema split. Values are raw JSON so they share the web shape.</summary>
    public class HistoryEntry
    {
        [JsonProperty("id")] public string Id;
        [JsonProperty("date")] public string Date;
        [JsonProperty("examSlug")] public string ExamSlug;
        [JsonProperty("examName")] public string ExamName;
        [JsonProperty("passageTitle")] public string PassageTitle;
        [JsonProperty("language")] public string Language;
        [JsonProperty("netWpm")] public double NetWpm;
        [JsonProperty("grossWpm")] public double GrossWpm;
        [JsonProperty("accuracy")] public double Accuracy;
        [JsonProperty("fullMistakes")] public double FullMistakes;
        [JsonProperty("halfMistakes")] public double HalfMistakes;
        [JsonProperty("backspaces")] public int Backspaces;
        [JsonProperty("elapsedSec")] public double ElapsedSec;
        [JsonProperty("qualified")] public bool Qualified;
        /// <summary>
        /// The nullable fields below are left out of the JSON when null, so entries without them
        /// keep the shorter shape.
        /// </summary>
        [JsonProperty("pauses", NullValueHandling = NullValueHandling.Ignore)] public int? Pauses;
        [JsonProperty("pausedSec", NullValueHandling = NullValueHandling.Ignore)] public double? PausedSec;
        [JsonProperty("customRules", NullValueHandling = NullValueHandling.Ignore)] public List<string> CustomRules;
        [JsonProperty("variantId", NullValueHandling = NullValueHandling.Ignore)] public string VariantId;
        [JsonProperty("keyboard", NullValueHandling = NullValueHandling.Ignore)] public string Keyboard;
        [JsonProperty("passageId", NullValueHandling = NullValueHandling.Ignore)] public string PassageId;
        [JsonProperty("pendingUpload", NullValueHandling = NullValueHandling.Ignore)] public bool? PendingUpload;
    }

    /// <summary>
    /// A paused test with its passage and session state, stored under an exam-and-variant key in
    /// the "unfinished" file.
    /// </summary>
    public class UnfinishedTest
    {
        public string ExamSlug;
        public string VariantId;
        public string Keyboard;
        public double DurationSec;
        public bool OsInscript;
        public bool Helpers;
        /// <summary>null on saves that predate the setting.</summary>
        public bool? PaperOnScreen;
        public Passage Passage;
        public SessionState State;
    }

    public static class Store
    {
        public const int HistoryKeep = 300;
        public const int DetailKeep = 5;
        /// <summary>
        /// 24 × 3,600,000 = 86,400,000 ms, one day; it is compared against State.SavedAt in
        /// ReadUnfinished.
        /// </summary>
        const long UnfinishedTtlMs = 24 * 3600_000;

        /// <summary>
        /// Each store name maps to "&lt;name&gt;.json" directly under Services.DataDir.
        /// </summary>
        static string PathOf(string name) => Path.Combine(Services.DataDir, name + ".json");

        /// <summary>Files that are there but could not be read the last time: what was read in their place is not written over them.
        /// A file whose content is not JSON never reads, so it is copied beside it as .bad and then written anew.</summary>
        static readonly HashSet<string> Unread = new HashSet<string>();

        public static T Read<T>(string name, T fallback)
        {
            try
            {
                var p = PathOf(name);
                // A missing file is the normal first-run case; it returns the fallback without
                // marking the name, so a later Write can create it.
                if (!File.Exists(p)) return fallback;
                var value = JsonConvert.DeserializeObject<T>(File.ReadAllText(p));
                // A successful read clears any earlier mark, so writes to this name work again.
                lock (Unread) Unread.Remove(name);
                // A file holding the JSON literal null deserializes to null, and the caller gets
                // the fallback instead.
                return value ?? fallback;
            }
            catch (JsonException) { try { File.Copy(PathOf(name), PathOf(name) + ".bad", true); } catch (Exception) { lock (Unread) Unread.Add(name); } return fallback; }
            catch (Exception) { lock (Unread) Unread.Add(name); return fallback; }
        }

        public static bool Write(string name, object value)
        {
            // Names marked by Read are not written, so the file on disk survives until a later
            // Read succeeds.
            lock (Unread) if (Unread.Contains(name)) return false;
            try
            {
                Directory.CreateDirectory(Services.DataDir);
                var p = PathOf(name);
                var tmp = p + ".tmp";
                // Serializing to a sibling .tmp file first means a failed write leaves the
                // existing file intact.
                File.WriteAllText(tmp, JsonConvert.SerializeObject(value));
                // File.Replace swaps the temp file over an existing one; Move covers the first
                // save, when there is nothing to replace.
                if (File.Exists(p)) File.Replace(tmp, p, null); else File.Move(tmp, p);
                return true;
            }
            catch (Exception) { return false; }
        }

        public class Settings
        {
            public bool Helpers;
            public bool OsInscript;
            public bool HallSound;
            public bool HallLock = true;
            public int CancelsInARow;
            public string ClientId;
            /// <summary>"en" or "hi" — the translated strings' language.</summary>
            public string Lang = "en";
            public int FontSize = 18;
            /// <summary>Per exam, per variant: manual screen overrides as a sparse
            /// JSON object so anything the website writes survives untouched.</summary>
            public Dictionary<string, Dictionary<string, JObject>> Screen = new Dictionary<string, Dictionary<string, JObject>>();
        }
        static Settings _settings;
        public static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        /// <summary>
        /// Loaded once and cached; callers change this shared object and then call SavePrefs. If
        /// the write is refused or fails, the changes live only in memory for the session.
        /// </summary>
        public static Settings Prefs => _settings ?? (_settings = Read("settings", new Settings()));
        public static void SavePrefs() => Write("settings", Prefs);

        /// <summary>Manual overrides for one variant's TYPING screen.</summary>
        public static ScreenOverrides GetScreen(string slug, string variantId, ResolvedUi ui)
        {
            Dictionary<string, JObject> byExam;
            JObject raw = null;
            // With no entry for the exam or the variant, raw stays null and Clean receives null.
            if (Prefs.Screen.TryGetValue(slug, out byExam)) byExam.TryGetValue(variantId, out raw);
            return ScreenOverrides.Clean(ui, raw);
        }
        public static void SaveScreen(string slug, string variantId, ScreenOverrides o)
        {
            Dictionary<string, JObject> byExam;
            // The per-exam dictionary is created on first save for that exam.
            if (!Prefs.Screen.TryGetValue(slug, out byExam)) Prefs.Screen[slug] = byExam = new Dictionary<string, JObject>();
            // An empty override set removes the variant's entry rather than storing an empty
            // object, which can leave an empty per-exam dictionary behind.
            if (o.IsEmpty) byExam.Remove(variantId);
            else byExam[variantId] = o.ToJson();
            SavePrefs();
        }

        public static void NoteCancel() { Prefs.CancelsInARow++; SavePrefs(); }
        /// <summary>
        /// Skips the disk write when the counter is already zero.
        /// </summary>
        public static void NoteFinish() { if (Prefs.CancelsInARow == 0) return; Prefs.CancelsInARow = 0; SavePrefs(); }
        public const int NudgeAfter = 3;

        /// <summary>
        /// For example, slug "a" and variant "b" give the key "a:b".
        /// </summary>
        static string UnfinishedId(string slug, string variantId) => slug + ":" + variantId;
        static Dictionary<string, UnfinishedTest> ReadUnfinished()
        {
            var all = Read("unfinished", new Dictionary<string, UnfinishedTest>());
            // Drops null entries, entries without state, and entries saved a day or more ago. For
            // example, SavedAt 25 hours back gives 90,000,000 ≥ 86,400,000, so the entry is
            // dropped.
            var fresh = all.Where(kv => kv.Value?.State != null && Now - kv.Value.State.SavedAt < UnfinishedTtlMs)
                           .ToDictionary(kv => kv.Key, kv => kv.Value);
            // The pruned set is written back only when something was dropped, so plain reads do
            // not touch the file.
            if (fresh.Count != all.Count) Write("unfinished", fresh);
            return fresh;
        }
        public static UnfinishedTest GetUnfinished(string slug, string variantId)
        {
            UnfinishedTest t;
            return ReadUnfinished().TryGetValue(UnfinishedId(slug, variantId), out t) ? t : null;
        }
        public static bool SaveUnfinished(UnfinishedTest t)
        {
            // Holds at most one unfinished test per exam and variant; a new save replaces the old
            // one, and the result of the write is returned.
            var all = ReadUnfinished(); all[UnfinishedId(t.ExamSlug, t.VariantId)] = t; return Write("unfinished", all);
        }
        public static void ClearUnfinished(string slug, string variantId)
        {
            var all = ReadUnfinished();
            // Writes only when an entry was actually removed.
            if (all.Remove(UnfinishedId(slug, variantId))) Write("unfinished", all);
        }

        public static List<HistoryEntry> History() => Read("history", new List<HistoryEntry>());
        public static void AddHistory(HistoryEntry e, RawAttempt raw)
        {
            // Puts the new entry first and keeps 300; with 300 already stored, the oldest (last)
            // one falls off.
            Write("history", new[] { e }.Concat(History()).Take(HistoryKeep).ToList());
            // Raw attempt data is kept only for the five newest attempts that had any, so
            // GetDetail returns null for older ids.
            if (raw != null) Write("details", new[] { new Detail { Id = e.Id, Raw = raw } }.Concat(Details()).Take(DetailKeep).ToList());
        }
        public static void UpdateHistory(HistoryEntry e)
        {
            var all = History(); int i = all.FindIndex(x => x.Id == e.Id);
            // Replaces the first entry with the same Id; an id that is not stored changes nothing.
            if (i >= 0) { all[i] = e; Write("history", all); }
        }
        public class Detail { public string Id; public RawAttempt Raw; }
        public static List<Detail> Details() => Read("details", new List<Detail>());
        public static RawAttempt GetDetail(string id) => Details().FirstOrDefault(d => d.Id == id)?.Raw;
        public static void ClearHistory() { Write("history", new List<HistoryEntry>()); Write("details", new List<Detail>()); }

        /// <summary>
        /// Read as a raw token so Practice.Sanitize sees whatever is on disk; a missing file gives
        /// an empty object.
        /// </summary>
        public static PracticeConfig PracticeConfig() => Practice.Sanitize(Read<JToken>("practice", new JObject()));
        public static void SavePracticeConfig(PracticeConfig c) => Write("practice", c);
        const int RunsKeep = 20;
        public static void SavePracticeRun(string id, PracticeConfig c)
        {
            var all = Read<Dictionary<string, PracticeConfig>>("practice-runs", new Dictionary<string, PracticeConfig>());
            all[id] = c;
            // Keeps the 20 keys that sort last in ordinal order. For example, with 21 runs,
            // Skip(1) drops the key that sorts first, which is the id just added if it sorts
            // lowest.
            Write("practice-runs", all.OrderBy(k => k.Key, StringComparer.Ordinal).Skip(Math.Max(0, all.Count - RunsKeep))
                .ToDictionary(k => k.Key, k => all[k.Key]));
        }
        public static PracticeConfig PracticeRun(string id)
        {
            JToken raw;
            // Read as raw tokens so each run is sanitized on the way out; an unknown id returns
            // null.
            return Read<Dictionary<string, JToken>>("practice-runs", new Dictionary<string, JToken>()).TryGetValue(id, out raw) ? Practice.Sanitize(raw) : null;
        }

        /// <summary>
        /// Accepts 4 to 20 characters, each a lowercase ASCII letter or a digit.
        /// </summary>
        static readonly System.Text.RegularExpressions.Regex OwnIdOk = new System.Text.RegularExpressions.Regex("^[a-z0-9]{4,20}$");
        /// <summary>
        /// Entries that fail any check are skipped, not repaired: a bad id, a null title, empty
        /// text or text over 120,000 characters, a language other than "english" or "hindi", or a
        /// negative Part. The cap of 10 applies after filtering.
        /// </summary>
        public static List<OwnTextItem> OwnTexts() => Read("own-texts", new List<OwnTextItem>()).Where(o =>
            o != null && o.Id != null && OwnIdOk.IsMatch(o.Id) && o.Title != null && !string.IsNullOrEmpty(o.Text)
            && o.Text.Length <= 120_000 && (o.Language == "english" || o.Language == "hindi") && o.Part >= 0).Take(10).ToList();
        public static bool SaveOwnTexts(List<OwnTextItem> list) => Write("own-texts", OwnText.ForStore(list));

        // ---- Learn ----------------------------------------------------------

        static LearnProgress _learn;
        /// <summary>
        /// Cached after the first read; stored progress is used only when its V is 1, and otherwise
        /// a fresh LearnProgress replaces it.
        /// </summary>
        public static LearnProgress Learn => _learn ?? (_learn = Read<LearnProgress>("learn", null) is LearnProgress p && p.V == 1 ? p : new LearnProgress());
        /// <summary>
        /// The cache is updated even if the write fails, so the session keeps the new progress.
        /// </summary>
        static void SaveLearn(LearnProgress p) => Write("learn", _learn = p);
        public static void RecordLesson(LessonRecord r) => SaveLearn(Progress.AddLesson(Learn, r));
        public static void RecordPlacement(string course, string checkpoint)
        { var p = Progress.AddPlacement(Learn, course, checkpoint); if (p != Learn) SaveLearn(p); }
        public static void RecordCertificate(string course, Certificate cert, string kind)
        { var p = Progress.SetCertificate(Learn, course, cert, kind); if (p != Learn) SaveLearn(p); }
        public class LearnUi
        {
            public bool Keyboard = true, Hands = true, Sound = true;
            public string HindiCourseLang = "hi";
        }
        /// <summary>
        /// Not cached: each call reads the file again, so callers should keep the returned object.
        /// </summary>
        public static LearnUi GetLearnUi() => Read("learn-ui", new LearnUi());
        public static void SetLearnUi(LearnUi ui) => Write("learn-ui", ui);

        // ---- Games ----------------------------------------------------------

        public class GamePrefs
        {
            [JsonProperty("keyboard")] public string Keyboard;
            [JsonProperty("vocabTime")] public int? VocabTime;
            [JsonProperty("atoz")] public Dictionary<string, string> AtoZ = new Dictionary<string, string>();
            [JsonProperty("layout")] public string Layout;
            [JsonProperty("sfx")] public bool? Sfx;
            [JsonProperty("bubblesMode")] public string BubblesMode;
            [JsonProperty("wordtrisMode")] public string WordtrisMode;
            [JsonProperty("bubblesModeHi")] public string BubblesModeHi;
            [JsonProperty("wordtrisModeHi")] public string WordtrisModeHi;
            [JsonProperty("vocabKinds")] public Dictionary<string, List<string>> VocabKinds = new Dictionary<string, List<string>>();
            [JsonProperty("skill")] public Dictionary<string, List<int>> Skill = new Dictionary<string, List<int>>();
        }
        public static GamePrefs GetGamePrefs() => Read("game-prefs", new GamePrefs());
        /// <summary>
        /// Read, change and write happen in one call, so the callback only edits the freshly read
        /// object.
        /// </summary>
        public static void SaveGamePrefs(Action<GamePrefs> change) { var g = GetGamePrefs(); change(g); Write("game-prefs", g); }

        public static Best GetBest(string game, string mode, string kb)
        {
            Best b;
            return Read<Dictionary<string, Best>>("game-bests", new Dictionary<string, Best>()).TryGetValue(GameScores.BestKey(game, mode, kb), out b) ? b : null;
        }
        public static (Best best, bool isNew) RecordBest(string game, string mode, string kb, double score, double accuracy)
        {
            var all = Read<Dictionary<string, Best>>("game-bests", new Dictionary<string, Best>());
            var key = GameScores.BestKey(game, mode, kb);
            Best prev; all.TryGetValue(key, out prev);
            // Which score counts as better is decided per game by GameScores.Beats; the first
            // score for a key always counts as new.
            var isNew = prev == null || GameScores.Beats(game, score, prev.Score);
            if (isNew) { all[key] = new Best { Score = score, Accuracy = accuracy, At = Progress.Iso(DateTimeOffset.UtcNow) }; Write("game-bests", all); }
            // Returns the previous best, or null if there was none, and not the record just
            // stored.
            return (prev, isNew);
        }
        public static List<GameRun> GameRuns() => Read("game-runs", new List<GameRun>());
        /// <summary>
        /// Newest run first, capped at 100.
        /// </summary>
        public static void AddGameRun(GameRun r) => Write("game-runs", new[] { r }.Concat(GameRuns()).Take(100).ToList());
        public static void ClearGameRuns() { Write("game-runs", new List<GameRun>()); }

        // ---- Vocab ----------------------------------------------------------

        public static DeckState GetDeck(string language) =>
            Read<Dictionary<string, DeckState>>("vocab-deck", new Dictionary<string, DeckState>()).TryGetValue(language, out var d) && d != null ? d : new DeckState();
        public static void SaveDeck(string language, DeckState d)
        {
            var all = Read<Dictionary<string, DeckState>>("vocab-deck", new Dictionary<string, DeckState>());
            // The other languages' decks are read and written back unchanged alongside this one.
            all[language] = d; Write("vocab-deck", all);
        }

        public class RaceStore
        {
            [JsonProperty("skin")] public string Skin;
            [JsonProperty("sound")] public bool? Sound;
            [JsonProperty("recent")] public List<string> Recent = new List<string>();
            [JsonProperty("best")] public Dictionary<string, double> Best = new Dictionary<string, double>();
            [JsonProperty("levels")] public Dictionary<string, LevelState> Levels = new Dictionary<string, LevelState>();
        }
        public static RaceStore GetRace() => Read("race", new RaceStore());
        /// <summary>
        /// Same read, change and write pattern as SaveGamePrefs.
        /// </summary>
        public static void SaveRace(Action<RaceStore> change) { var r = GetRace(); change(r); Write("race", r); }

        /// <summary>A random id stamped onto every blind shelf run — the best's
        /// identity across two machines. Minted once; here because the
        /// auto-sync ticket needs it the instant the race ends.</summary>
        public static string ClientId
        {
            get
            {
                // Generated and saved on first use; if saving fails, the id still stays in the
                // cached Prefs for the rest of the session.
                if (string.IsNullOrEmpty(Prefs.ClientId)) { Prefs.ClientId = Guid.NewGuid().ToString(); SavePrefs(); }
                return Prefs.ClientId;
            }
        }
    }
}
