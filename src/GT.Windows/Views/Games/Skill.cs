/*
 * Keeps each game's last five reached levels in game prefs. Boost turns that history into a
 * starting level through Arcade.BoostFrom, and an empty history is used when none is stored.
 */
using System.Collections.Generic;
using System.Linq;
using GT.Core.Games;

namespace GT.Windows.Views.Games
{
    /// <summary>Timed-game level memory: mid-run promotions carry over across rounds.</summary>
    internal static class Skill
    {
        public static int Boost(string game)
        {
            return Arcade.BoostFrom(Store.GetGamePrefs().Skill.TryGetValue(game, out var l) ? l : new List<int>());
        }

        public static void Record(string game, int level)
            => Store.SaveGamePrefs(p =>
            {
                var list = p.Skill.TryGetValue(game, out var l) && l != null ? l : new List<int>();
                list.Add(level);
                // Trims the history to the newest five entries: with seven entries it skips the
                // first two.
                p.Skill[game] = list.Skip(System.Math.Max(0, list.Count - 5)).ToList();
            });
    }
}
