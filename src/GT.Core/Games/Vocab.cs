using System;
using System.Collections.Generic;

namespace GT.Core.Games
{
    /// <summary>The Vocab Racer rules: the word decks, their categories and kinds, and the spaced deck.</summary>
    public static class Vocab
    {
        public static Dictionary<string, (string En, string Hi)> Categories => throw new NotImplementedException();

        public static List<int> Times => throw new NotImplementedException();

        public static Dictionary<string, List<(string Id, string En, string Hi)>> WordKinds => throw new NotImplementedException();

        public static List<string> CleanKinds(string lang, List<string> kinds)
        {
            throw new NotImplementedException();
        }

        public static List<VocabItem> Load(string lang)
        {
            throw new NotImplementedException();
        }

        public static List<VocabItem> RoundPool(List<VocabItem> all, List<string> kinds, string keyboard)
        {
            throw new NotImplementedException();
        }

        public static DeckState StartPass(DeckState deck, List<VocabItem> round)
        {
            throw new NotImplementedException();
        }

        public static List<VocabItem> DealRound(List<VocabItem> round, DeckState pass, Func<double> rng)
        {
            throw new NotImplementedException();
        }

        public static Row Row(VocabItem item, string keyboard)
        {
            throw new NotImplementedException();
        }

        public static DeckState SaveRound(DeckState deck, int poolSize, List<(string Id, bool Clean)> lines)
        {
            throw new NotImplementedException();
        }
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
    }
}
