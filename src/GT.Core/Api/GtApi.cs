/*
 * Fetches exams, passages, boards, live-test and game data from the site over HTTP, falling back
 * first to a disk copy of the last good answer and, for exams and passages, to data bundled with
 * the app. Every request goes through Send, which adds the bearer session token and turns any
 * failure into status 0 while updating Online; Get adds JSON parsing and the named disk cache on
 * top of it. Passages have one more fallback: the bundled passages.json, grouped by
 * "exam/variant", supplies lists, single passages and random picks when the site and cache give
 * nothing. SessionToken is shared state: the sign-in calls set it and every later request carries
 * it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GT.Core.Games;
using GT.Core.Models;
using GT.Core.Typing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace GT.Core.Api
{
    /// <summary>The client of the site's API, with a disk cache and the bundled data as fallback.</summary>
    public partial class GtApi
    {
        /// <summary>Today's live test: its window, tracks and board limits.</summary>
        public class LiveInfo
        {
            public bool Open { get; set; }
            public bool Closed { get; set; }
            public DateTime Now { get; set; }
            public DateTime OpensAt { get; set; }
            public DateTime ClosesAt { get; set; }
            public string Day { get; set; }
            public string Yesterday { get; set; }
            public int From { get; set; }
            public int To { get; set; }
            public int Attempts { get; set; }
            public List<LiveTest> Tests { get; set; } = new List<LiveTest>();
            public List<LivePeople> YesterdayPeople { get; set; } = new List<LivePeople>();
            public Dictionary<string, double> BoardLimit { get; set; } = new Dictionary<string, double>();
        }

        /// <summary>One exam track of the day's live test.</summary>
        public class LiveTest
        {
            public string TrackId { get; set; }
            public string Exam { get; set; }
            public string Variant { get; set; }
            public string ExamName { get; set; }
            public string VariantLabel { get; set; }
            public string Language { get; set; }
            public string NewsDay { get; set; }
            public string PassageId { get; set; }
            public string PassageTitle { get; set; }
            public double DurationSec { get; set; }
            public int People { get; set; }
        }

        /// <summary>How many students took a live track's test.</summary>
        public class LivePeople
        {
            public string TrackId { get; set; }
            public int People { get; set; }
        }

        /// <summary>
        /// Camel-cased names match the site's JSON, and null values are skipped, so bodies built
        /// with these settings carry only the fields that were set.
        /// </summary>
        static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
        };

        /// <summary>
        /// A single client serves every call; when the 20-second timeout runs out, Send falls into
        /// its general catch, returns status 0 and marks the client offline.
        /// </summary>
        readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        readonly string _baseUrl;
        readonly string _cacheDir;
        readonly Func<string, string> _readBundled;
        /// <summary>
        /// RandomPassage can run on several threads at once and System.Random is not thread-safe,
        /// so it is only touched under a lock on itself.
        /// </summary>
        readonly Random _random = new Random();

        public GtApi(string baseUrl, string cacheDir, Func<string, string> readBundled)
        {
            // Trailing slashes are trimmed so that paths, which all begin with "/", join without a
            // doubled slash.
            _baseUrl = (baseUrl ?? "").TrimEnd('/');
            _cacheDir = cacheDir;
            _readBundled = readBundled;
            // TryParseAdd leaves the header unset instead of throwing if the string does not
            // parse.
            _http.DefaultRequestHeaders.UserAgent.TryParseAdd(UserAgent);
        }

        /// <summary>False after a call that could not reach the site, true again after one that could.</summary>
        public bool Online { get; private set; } = true;
        /// <summary>
        /// Sent as a Bearer header on every request while it is not empty; the sign-in calls set it
        /// and ending a session clears it.
        /// </summary>
        public string SessionToken { get; set; }

        public async Task<List<Exam>> Exams()
        {
            // The site (or its cached copy under "exams") comes first, then bundled exams.json,
            // then an empty list, so callers never get null.
            return await Get<List<Exam>>("/exams", "exams").ConfigureAwait(false)
                ?? Bundled<List<Exam>>("exams.json")
                ?? new List<Exam>();
        }

        /// <summary>The passages of an exam variant, without their text.</summary>
        public async Task<List<Passage>> PassagesFor(string examSlug, ExamVariant variant)
        {
            // Without an exam slug or variant id there is nothing to ask for, so the site is not
            // called.
            if (examSlug == null || variant?.Id == null) return new List<Passage>();
            // For exam "ssc" and variant "hindi" the key is "ssc/hindi"; it names the bundled
            // group and, as "passages-ssc/hindi", the cache file "passages-ssc_hindi.json".
            string key = examSlug + "/" + variant.Id;
            var list = await Get<List<Passage>>("/exams/" + Escape(examSlug) + "/variants/" + Escape(variant.Id) + "/passages",
                                               "passages-" + key).ConfigureAwait(false);
            // Bundled passages carry their text; Text and Kruti are cleared so the list looks like
            // the site's text-less one. Changing the objects is harmless because BundledPassages
            // parses fresh ones on every call.
            if (list == null && BundledPassages().TryGetValue(key, out var bundled))
                list = bundled.Select(p => { p.Text = null; p.Kruti = null; return p; }).ToList();
            return list ?? new List<Passage>();
        }

        /// <summary>One passage with its full text; null when it can be had neither from the site nor from this computer.</summary>
        public async Task<Passage> Passage(string idOrSlug)
        {
            if (string.IsNullOrEmpty(idOrSlug)) return null;
            // An answer without text cannot be typed, so it falls through to the bundled copy
            // rather than being returned.
            var passage = await Get<Passage>("/passages/" + Escape(idOrSlug), "passage-" + idOrSlug).ConfigureAwait(false);
            if (passage != null && !string.IsNullOrEmpty(passage.Text)) return passage;
            // Searches every bundled group and matches either the id or the slug; the first match
            // wins.
            return BundledPassages().Values.SelectMany(g => g).FirstOrDefault(p => p.Id == idOrSlug || p.Slug == idOrSlug);
        }

        /// <summary>A random full passage of the query's language, passage group and length, other than the excluded title.</summary>
        public async Task<Passage> RandomPassage(PassageQuery query, string exclude = null, CancellationToken ct = default)
        {
            query = query ?? new PassageQuery();
            // minWords is sent only when above zero; Query drops the null values.
            var (status, text) = await Send(HttpMethod.Get, "/passages/random" + Query(
                ("language", query.Language), ("key", query.Key), ("minWords", query.MinWords > 0 ? (object)query.MinWords : null),
                ("exclude", exclude)), null, ct).ConfigureAwait(false);
            // 404 means the site has no fitting passage, so the bundled pool is not tried; it is
            // used only when the site could not be reached or gave another failure or an
            // unreadable body.
            if (status == 404) return null;
            var passage = status == 200 ? Parse<Passage>(text) : null;
            if (passage != null) return passage;
            // The site could not be asked: pick from the passages bundled with the app.
            var groups = BundledPassages();
            // When the key is null or names no bundled group, every group is searched; otherwise
            // only that group. The empty-text test comes before WordsOf, so WordsOf never splits a
            // null text.
            var fits = groups
                .Where(g => query.Key == null || !groups.ContainsKey(query.Key) || g.Key == query.Key)
                .SelectMany(g => g.Value)
                .Where(p => !string.IsNullOrEmpty(p.Text)
                            && (string.IsNullOrEmpty(query.Language) || p.Language == query.Language)
                            && WordsOf(p) >= query.MinWords
                            && (exclude == null || p.Title != exclude))
                .ToList();
            // Null when nothing fits; otherwise one uniformly chosen passage.
            lock (_random) return fits.Count == 0 ? null : fits[_random.Next(fits.Count)];
        }

        /// <summary>The exam slugs in the order the home page lists them.</summary>
        public async Task<List<string>> HomeOrder()
        {
            // Cached under "home-order"; an empty list when neither the site nor the cache
            // answers.
            return await Get<List<string>>("/exams/home-order", "home-order").ConfigureAwait(false) ?? new List<string>();
        }

        /// <summary>The slugs of the exams most taken lately.</summary>
        public async Task<List<string>> PopularExams()
        {
            return await Get<List<string>>("/exams/popular", "popular").ConfigureAwait(false) ?? new List<string>();
        }

        public async Task<Showcase> Showcase()
        {
            return await Get<Showcase>("/showcase", "showcase").ConfigureAwait(false) ?? new Showcase();
        }

        /// <summary>Asks the site for the start token of an attempt; null when it could not be had.</summary>
        public async Task<string> StartAttempt(string examSlug, string variantId, string passageId)
        {
            // Only a 200 or 201 is read; a body without "token" also yields null.
            var (status, text) = await Send(HttpMethod.Post, "/attempts",
                new JObject { ["exam"] = examSlug, ["variant"] = variantId, ["passage"] = passageId }).ConfigureAwait(false);
            return status == 200 || status == 201 ? (string)Parse<JObject>(text)?["token"] : null;
        }

        /// <summary>Uploads a finished result; the HTTP status, or 0 when the site could not be reached.</summary>
        public async Task<int> PostResult(JObject body)
        {
            // The raw status lets the caller tell 0 (could not reach the site) from a rejection
            // such as 400.
            return (await Send(HttpMethod.Post, "/results", body).ConfigureAwait(false)).status;
        }

        public Task<Board> ExamBoard(string examSlug, string variantId, string period, string clientId)
        {
            // No cache name, so boards are never kept on disk; null on any failure.
            return Get<Board>("/boards/exam/" + Escape(examSlug) + "/" + Escape(variantId)
                              + Query(("period", period), ("clientId", clientId)));
        }

        /// <summary>A passage's board; with a score, also where that score would stand.</summary>
        public Task<Board> PassageBoard(string passageId, string examSlug, string variantId, string clientId, double? net, double? accuracy, bool? qualified)
        {
            // Query leaves out null arguments, so net, accuracy and qualified are sent only with a
            // score; qualified goes out as "true" or "false".
            return Get<Board>("/boards/passage/" + Escape(passageId) + Query(("exam", examSlug), ("variant", variantId),
                              ("clientId", clientId), ("net", net), ("accuracy", accuracy), ("qualified", qualified)));
        }

        public Task<LiveInfo> Live(string clientId = null)
        {
            return Get<LiveInfo>("/live" + Query(("clientId", clientId)));
        }

        public Task<Board> LiveBoardOf(string trackId, string day, string clientId = null)
        {
            return Get<Board>("/live/" + Escape(day) + "/" + Escape(trackId) + "/board" + Query(("clientId", clientId)));
        }

        public Task<Board> GameBoard(string game, string mode, string keyboard, string period, string clientId)
        {
            return Get<Board>("/games/" + Escape(game) + "/board" + Query(("mode", mode), ("keyboard", keyboard),
                              ("period", period), ("clientId", clientId)));
        }

        /// <summary>The cars the site offers; null when it gave no answer.</summary>
        public async Task<List<RealCar>> Cars()
        {
            // Not cached; null when the call fails or the answer has no "cars" field.
            return (await Get<JObject>("/games/cars").ConfigureAwait(false))?["cars"]?.ToObject<List<RealCar>>();
        }

        /// <summary>Stored race runs of other players on a track, nearest the given speed first.</summary>
        public async Task<List<Ghost>> Ghosts(string trackId, string clientId, double? nearWpm, CancellationToken ct)
        {
            // Cancelling through ct makes Send return 0, which ends here as an empty list.
            return await Get<List<Ghost>>("/games/race/ghosts" + Query(("track", trackId), ("clientId", clientId), ("near", nearWpm)),
                                          null, ct).ConfigureAwait(false) ?? new List<Ghost>();
        }

        // ---- Plumbing shared by every call ----

        /// <summary>Sends one request; the status (0 when the site could not be reached) and the body.</summary>
        async Task<(int status, string text)> Send(HttpMethod method, string path, JToken body = null, CancellationToken ct = default)
        {
            try
            {
                using (var request = new HttpRequestMessage(method, _baseUrl + path))
                {
                    // Requests without a session go out with no Authorization header.
                    if (!string.IsNullOrEmpty(SessionToken))
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", SessionToken);
                    if (body != null)
                        request.Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
                    using (var response = await _http.SendAsync(request, ct).ConfigureAwait(false))
                    {
                        // The body is read whatever the status, so error and problem codes in a
                        // failed answer reach the callers.
                        string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // Any HTTP answer, even a 500, proves the site was reached.
                        Online = true;
                        return ((int)response.StatusCode, text);
                    }
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // A cancellation the caller asked for leaves Online as it was, since it says
                // nothing about the site; a timeout does not set ct and so falls to the next
                // catch.
                return (0, null);
            }
            catch (Exception)
            {
                // Connection, name lookup, timeout and other failures all count as offline.
                Online = false;
                return (0, null);
            }
        }

        /// <summary>A GET answer; when it fails, the last good answer kept under cacheName, else null.</summary>
        async Task<T> Get<T>(string path, string cacheName = null, CancellationToken ct = default) where T : class
        {
            var (status, text) = await Send(HttpMethod.Get, path, null, ct).ConfigureAwait(false);
            // Only a 2xx answer is parsed; any other status gives null here.
            var value = status >= 200 && status < 300 ? Parse<T>(text) : null;
            // Without a cache name the call is never cached: the answer or null.
            if (cacheName == null) return value;
            // The raw text is stored, so a later read parses it exactly as the live answer was
            // parsed.
            if (value != null) { WriteCache(cacheName, text); return value; }
            // On failure or unreadable JSON the last good copy is parsed; with no copy, ReadCache
            // gives null and so does this.
            return Parse<T>(ReadCache(cacheName));
        }

        static T Parse<T>(string text) where T : class
        {
            // Empty text and malformed JSON both become null, so callers treat them like a missing
            // answer.
            if (string.IsNullOrEmpty(text)) return null;
            try { return JsonConvert.DeserializeObject<T>(text, JsonSettings); }
            catch (JsonException) { return null; }
        }

        string CachePath(string name)
        {
            // Every character but letters, digits, "-" and "_" becomes "_": "passages-ssc/hindi"
            // becomes "passages-ssc_hindi".
            var safe = new string(name.Select(c => char.IsLetterOrDigit(c) || c == '-' || c == '_' ? c : '_').ToArray());
            return Path.Combine(_cacheDir, safe + ".json");
        }

        void WriteCache(string name, string text)
        {
            // With no cache directory, caching is switched off.
            if (string.IsNullOrEmpty(_cacheDir)) return;
            try
            {
                // Write failures are swallowed so a full or locked disk never fails the call
                // itself.
                Directory.CreateDirectory(_cacheDir);
                File.WriteAllText(CachePath(name), text);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        string ReadCache(string name)
        {
            if (string.IsNullOrEmpty(_cacheDir)) return null;
            try { return File.ReadAllText(CachePath(name)); }
            catch (IOException) { return null; }
            catch (UnauthorizedAccessException) { return null; }
        }

        T Bundled<T>(string name) where T : class
        {
            // The reader may throw, for example on a missing resource; any exception gives null.
            try { return Parse<T>(_readBundled?.Invoke(name)); }
            catch (Exception) { return null; }
        }

        /// <summary>The bundled passages, grouped by "exam/variant"; fresh objects on every call.</summary>
        Dictionary<string, List<Passage>> BundledPassages()
        {
            // Each call reads and parses passages.json again and returns new objects.
            return Bundled<Dictionary<string, List<Passage>>>("passages.json") ?? new Dictionary<string, List<Passage>>();
        }

        static int WordsOf(Passage p)
        {
            // A WordCount from the data wins; otherwise words are counted by splitting on
            // whitespace, which a null separator selects.
            return p.WordCount ?? p.Text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
        }

        /// <summary>
        /// Null becomes "" so the path stays well formed.
        /// </summary>
        static string Escape(string part) => Uri.EscapeDataString(part ?? "");

        /// <summary>A query string of the pairs whose value is not null, numbers in invariant form.</summary>
        static string Query(params (string name, object value)[] pairs)
        {
            // bool is written by hand because Convert.ToString would give "True"; numbers use the
            // invariant culture so 42.5 never becomes "42,5". For ("net", 42.5), ("exam", null),
            // ("qualified", true) the result is "?net=42.5&qualified=true".
            var parts = pairs.Where(p => p.value != null).Select(p => p.name + "=" + Uri.EscapeDataString(
                p.value is bool b ? (b ? "true" : "false") : Convert.ToString(p.value, CultureInfo.InvariantCulture))).ToList();
            // With every value null there is no "?" at all.
            return parts.Count == 0 ? "" : "?" + string.Join("&", parts);
        }
    }
}
