using System;
using System.Collections.Generic;
using System.Linq;
using GT.Core.Learn;
using Newtonsoft.Json.Linq;

namespace GT.Core.Games
{
    /// <summary>The Vocab Racer rules: the word decks, their categories and kinds, and the spaced deck.</summary>
    public static class Vocab
    {
        private static JObject Data => GameData.Read("games-vocab.json");

        private static readonly Lazy<Dictionary<string, (string En, string Hi)>> CategoryNames = new Lazy<Dictionary<string, (string En, string Hi)>>(() =>
            ((JObject)Data["categories"]).Properties().ToDictionary(p => p.Name, p => ((string)p.Value[0], (string)p.Value[1])));

        public static Dictionary<string, (string En, string Hi)> Categories => CategoryNames.Value;

        public static List<int> Times => Data["times"].Select(t => (int)t).ToList();

        /// <summary>The kinds of words to pick from, per language (each is a category).</summary>
        public static Dictionary<string, List<(string Id, string En, string Hi)>> WordKinds =>
            ((JObject)Data["kinds"]).Properties().ToDictionary(p => p.Name,
                p => p.Value.Select(id => (string)id).Select(id => (id, Categories[id].En, Categories[id].Hi)).ToList());

        /// <summary>The saved kinds that still exist for the language, each once; none means all.</summary>
        public static List<string> CleanKinds(string lang, List<string> kinds)
        {
            if (kinds == null || !WordKinds.TryGetValue(lang, out var known)) return new List<string>();
            return kinds.Where(k => known.Any(x => x.Id == k)).Distinct().ToList();
        }

        public static List<VocabItem> Load(string lang) => (Data["decks"][lang] ?? new JArray()).ToObject<List<VocabItem>>();

        /// <summary>The items of the chosen kinds (all when none is chosen) that this keyboard can type.</summary>
        public static List<VocabItem> RoundPool(List<VocabItem> all, List<string> kinds, string keyboard) =>
            all.Where(i => kinds == null || kinds.Count == 0 || kinds.Contains(i.C))
                .Where(i => Row(i, keyboard) != null)
                .ToList();

        /// <summary>The deck for a new round: the round count moves on, and once every word of the round has been seen a new pass begins.</summary>
        public static DeckState StartPass(DeckState deck, List<VocabItem> round)
        {
            var pass = Copy(deck);
            pass.Round++;
            bool dueNow = round.Any(i => pass.Due.TryGetValue(i.Id, out var at) && at <= pass.Round);
            if (round.Count > 0 && !dueNow && round.All(i => pass.Seen.Contains(i.Id)))
            {
                var ids = new HashSet<string>(round.Select(i => i.Id));
                pass.Seen = pass.Seen.Where(id => !ids.Contains(id)).ToList();
            }
            return pass;
        }

        /// <summary>The round in order: words due back first, then words not seen in this pass, then the rest, each group shuffled.</summary>
        public static List<VocabItem> DealRound(List<VocabItem> round, DeckState pass, Func<double> rng)
        {
            int Group(VocabItem i)
            {
                bool due = pass.Due.TryGetValue(i.Id, out var at);
                if (due && at <= pass.Round) return 0;
                if (due) return 3;
                return pass.Seen.Contains(i.Id) ? 2 : 1;
            }
            return round.Select(i => (Item: i, Group: Group(i), Order: rng()))
                .OrderBy(x => x.Group).ThenBy(x => x.Order)
                .Select(x => x.Item)
                .ToList();
        }

        /// <summary>The stage line of an item (ending in a space to lead to the next line), or null when this keyboard cannot type it.</summary>
        public static Row Row(VocabItem item, string keyboard)
        {
            var units = LearnKeys.LineUnits(keyboard, item.L + " ", false);
            if (units == null) return null;
            return new Row { Id = item.Id, Units = units, Tag = item.C, Hint = item.H, Top = item.Top };
        }

        /// <summary>The deck after a round: the lines typed are seen; one typed with a mistake comes back next round; a full pass starts over.</summary>
        public static DeckState SaveRound(DeckState deck, int poolSize, List<(string Id, bool Clean)> lines)
        {
            var next = Copy(deck);
            foreach (var (id, clean) in lines)
            {
                if (!next.Seen.Contains(id)) next.Seen.Add(id);
                if (clean) next.Due.Remove(id);
                else next.Due[id] = next.Round + 1;
            }
            if (poolSize > 0 && next.Seen.Count >= poolSize) next.Seen = new List<string>();
            return next;
        }

        private static DeckState Copy(DeckState deck) => new DeckState
        {
            Seen = (deck?.Seen ?? new List<string>()).ToList(),
            Due = new Dictionary<string, int>(deck?.Due ?? new Dictionary<string, int>()),
            Round = deck?.Round ?? 0,
        };
    }

    /// <summary>One vocabulary line: the text to type, its category and its hint.</summary>
    public class VocabItem
    {
        public string Id;
        public string L;
        public string C;
        public string H;
        public bool? Top;
    }

    /// <summary>The spaced-repetition state of one language's vocab deck.</summary>
    public class DeckState
    {
        public List<string> Seen = new List<string>();
        /// <summary>Words typed with a mistake, and the round they come back in.</summary>
        public Dictionary<string, int> Due = new Dictionary<string, int>();
        /// <summary>The number of rounds started.</summary>
        public int Round;
    }
}
