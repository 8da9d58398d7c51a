using System.Windows.Media;
using GT.Windows.Views.Games;

namespace GT.Windows.Games
{
    /// <summary>The arcade palette's colour helpers in extension form: a new alpha, and a mix towards another colour.</summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// Both methods only forward to Palette, so results match calls made on Palette directly.
        /// </summary>
        public static Color Alpha(this Color c, double a) => Palette.Alpha(c, a);

        public static Color Mix(this Color a, Color b, double amount) => Palette.Mix(a, b, amount);
    }
}
