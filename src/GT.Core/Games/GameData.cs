using System;
using System.Collections.Concurrent;
using System.IO;
using Newtonsoft.Json.Linq;

namespace GT.Core.Games
{
    /// <summary>The games' bundled data files (letter sets, word lists, vocab decks, race tracks), read once.</summary>
    internal static class GameData
    {
        private static readonly ConcurrentDictionary<string, Lazy<string>> Files = new ConcurrentDictionary<string, Lazy<string>>();

        /// <summary>A data file, parsed afresh on each call so that background loads never share a tree with the screen.</summary>
        public static JObject Read(string name) =>
            JObject.Parse(Files.GetOrAdd(name, n => new Lazy<string>(() =>
            {
                using (var stream = typeof(GameData).Assembly.GetManifestResourceStream("GT.Core." + n))
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            })).Value);

        /// <summary>"english" for the English keyboard, "hindi" for the Hindi ones.</summary>
        public static string LanguageOf(string keyboard) => keyboard == "qwerty" ? "english" : "hindi";
    }
}
