using System;
using System.Collections.Concurrent;
using System.IO;
using Newtonsoft.Json.Linq;

namespace GT.Core.Games
{
    /// <summary>The games' bundled data files (letter sets, word lists, vocab decks, race tracks), read once.</summary>
    internal static class GameData
    {
        private static readonly ConcurrentDictionary<string, Lazy<JObject>> Files = new ConcurrentDictionary<string, Lazy<JObject>>();

        public static JObject Read(string name) =>
            Files.GetOrAdd(name, n => new Lazy<JObject>(() =>
            {
                using (var stream = typeof(GameData).Assembly.GetManifestResourceStream("GT.Core." + n))
                using (var reader = new StreamReader(stream))
                    return JObject.Parse(reader.ReadToEnd());
            })).Value;

        /// <summary>"english" for the English keyboard, "hindi" for the Hindi ones.</summary>
        public static string LanguageOf(string keyboard) => keyboard == "qwerty" ? "english" : "hindi";
    }
}
