using System;
using System.Collections.Generic;

namespace GT.Core.Games
{
    /// <summary>The arcade rules of Bubbles and WordTris: modes, new rounds, frames, presses and levels.</summary>
    public static class Arcade
    {
        public static List<BubbleMode> BubblesModes => throw new NotImplementedException();

        public static List<(string Id, string En, string Hi, string EnD, string HiD)> WordTrisModes => throw new NotImplementedException();

        public static List<string> CommonWords => throw new NotImplementedException();

        public static int BoostFrom(List<int> lastLevels)
        {
            throw new NotImplementedException();
        }

        public static double AccuracyOf(BubblesState s)
        {
            throw new NotImplementedException();
        }

        public static double AccuracyOf(WordTrisState s)
        {
            throw new NotImplementedException();
        }

        public static List<BubbleMode> BubblesModesFor(string lang)
        {
            throw new NotImplementedException();
        }

        public static bool IsTapMode(string mode)
        {
            throw new NotImplementedException();
        }

        public static List<(string Ch, string Key)> BubblePool(string mode, string keyboard)
        {
            throw new NotImplementedException();
        }

        public static BubblesState NewBubbles(string mode, int boost, List<(string Ch, string Key)> pool)
        {
            throw new NotImplementedException();
        }

        public static List<BubblesEvent> Tick(BubblesState s, double dtSec, Func<double> rng)
        {
            throw new NotImplementedException();
        }

        public static List<BubblesEvent> Press(BubblesState s, string chOrKeyId)
        {
            throw new NotImplementedException();
        }

        public static List<BubblesEvent> Tap(BubblesState s, int bubbleId)
        {
            throw new NotImplementedException();
        }

        public static List<BubblesEvent> Stray(BubblesState s)
        {
            throw new NotImplementedException();
        }

        public static List<(string Id, string En, string Hi, string EnD, string HiD)> WordTrisModesFor(string lang)
        {
            throw new NotImplementedException();
        }

        public static WordTrisState NewWordTris(string mode, int boost)
        {
            throw new NotImplementedException();
        }

        public static List<Card> CommonHindiCards(string keyboard)
        {
            throw new NotImplementedException();
        }

        public static List<Card> WordTrisDeck(string mode, string keyboard)
        {
            throw new NotImplementedException();
        }

        public static List<WordTrisEvent> Tick(WordTrisState s, double dt, List<Card> deck, Func<double> rng)
        {
            throw new NotImplementedException();
        }

        public static List<WordTrisEvent> Press(WordTrisState s, string ch, int forced)
        {
            throw new NotImplementedException();
        }

        public static List<WordTrisEvent> Release(WordTrisState s)
        {
            throw new NotImplementedException();
        }

        public static List<Block> Blocks(WordTrisState s)
        {
            throw new NotImplementedException();
        }

        public static (string Done, string Left) SplitTyped(Block b, int typed)
        {
            throw new NotImplementedException();
        }

        public static List<string> KeysOf(Block b)
        {
            throw new NotImplementedException();
        }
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
