/*
 * Builds the result sheet that score-based arcade games show when a run ends, and only reads the
 * ArcadeOutcome it is given. It shows the formatted score, a note comparing it with the previous
 * best, and stat tiles for level, accuracy, time survived and any game-specific extras. Below
 * those come the rank note and buttons wired to the caller's play-again and menu callbacks. The
 * caller records the best and supplies the leaderboard element, which is stacked under the result
 * card.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GT.Core.Games;
using GT.Core.Learn;
using GT.Windows.Views.Learn;
using static GT.Core.Text.Js;

namespace GT.Windows.Views.Games
{
    /// <summary>Shared result sheet for score-only arcade games.</summary>
    internal static class ArcadeResult
    {
        /// <summary>
        /// Floors minutes and seconds separately and pads seconds to two digits, so fractions are
        /// dropped: 125.7 gives 2 and 5.7, shown as "2:05".
        /// </summary>
        private static string Mmss(double s)
            => (int)Math.Floor(s / 60) + ":" + ((int)Math.Floor(s % 60)).ToString().PadLeft(2, '0');

        public static FrameworkElement Build(string game, ArcadeOutcome o,
            Action again, Action menu, FrameworkElement board)
        {
            // A run counts as a new best only when an earlier record existed. A first-ever score
            // has no Prev, so it falls through to the "first score" note.
            var newBest = o.IsBest && o.Prev != null;
            var score = P.Center(Ui.Text(GameScores.ShowScore(game, o.Points), 48,
                FontWeights.Black, "InkStrong"));
            var note = newBest ? L.T("New best! " + GameScores.ShowScore(game, o.Points - o.Prev.Score) + " points more than before.", "नया बेस्ट! पहले से " + GameScores.ShowScore(game, o.Points - o.Prev.Score) + " अंक ज़्यादा।")
                : o.Prev != null ? L.T("Your best: " + GameScores.ShowScore(game, o.Prev.Score), "आपका बेस्ट: " + GameScores.ShowScore(game, o.Prev.Score))
                : L.T("Your first score. Now beat it!", "पहला स्कोर। अब इसे हराइए!");
            // The mascot is chosen by priority: king for a new best, then cheer from level 8, then
            // wink for any points, else curious.
            var inner = GameParts.ResultTop(newBest ? "king" : o.Level >= 8 ? "cheer" : o.Points > 0 ? "wink" : "curious",
                L.T("Your score", "आपका स्कोर"), score, note);

            var tiles = new List<UIElement>
            {
                LearnWidgets.Tile(L.T("Level", "लेवल"), o.Level.ToString()),
                LearnWidgets.Tile(L.T("Accuracy", "शुद्धता"), ToFixed(o.Accuracy, 1) + "%"),
                LearnWidgets.Tile(L.T("Survived", "टिके"), Mmss(o.Played)),
            };
            // Label/value pairs supplied by the game are appended after the three fixed tiles, and
            // the row lays them out in five columns.
            tiles.AddRange(System.Linq.Enumerable.Select(o.Extra, x => LearnWidgets.Tile(x.Item1, x.Item2)));
            var row = P.Cols(5, tiles.ToArray());
            row.MaxWidth = 672;
            row.Margin = new Thickness(0, 20, 0, 0);
            inner.Children.Add(row);
            inner.Children.Add(GameParts.RankNote());
            inner.Children.Add(GameParts.ResultButtons(L.T("Play again", "फिर से खेलें"), again,
                L.T("Change game", "गेम बदलें"), menu, L.T("Press Enter to play again", "फिर से खेलने के लिए Enter दबाएं")));

            return new StackPanel
            {
                MaxWidth = 768,
                Children = { inner, P.M(board, 0, 32, 0, 0) },
            };
        }
    }
}
