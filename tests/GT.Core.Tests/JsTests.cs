/*
 * Checks the JavaScript-compatible helpers in Js against what a JavaScript engine gives for the
 * same input. The helpers cover rounding, fixed-digit and shortest number printing, JavaScript's
 * whitespace set, and splitting by code point.
 */
using GT.Core.Text;
using Xunit;

namespace GT.Core.Tests
{
    public class JsTests
    {
        /// <summary>
        /// Halves round toward positive infinity, so -2.5 gives -2. 0.49999999999999994 is the
        /// largest double below one half; adding 0.5 and flooring would give 1, but the expected
        /// result is 0.
        /// </summary>
        [Theory]
        [InlineData(2.5, 3)]
        [InlineData(-2.5, -2)]
        [InlineData(-2.6, -3)]
        [InlineData(0.49999999999999994, 0)]
        [InlineData(1.4, 1)]
        public void RoundTakesHalvesUp(double x, double want) => Assert.Equal(want, Js.Round(x));

        /// <summary>
        /// The double nearest 1.005 lies just below it, so two digits give 1.00. A tiny negative
        /// keeps its minus sign as -0.00, and at 1e21 exponent form is printed instead.
        /// </summary>
        [Theory]
        [InlineData(1.005, 2, "1.00")]
        [InlineData(1.255, 2, "1.25")]
        [InlineData(2.5, 0, "3")]
        [InlineData(-2.5, 0, "-3")]
        [InlineData(0.5, 1, "0.5")]
        [InlineData(-0.001, 2, "-0.00")]
        [InlineData(0.000001, 3, "0.000")]
        [InlineData(1e21, 2, "1e+21")]
        public void ToFixedRoundsTheExactValue(double x, int digits, string want) => Assert.Equal(want, x.ToFixed(digits));

        /// <summary>
        /// Plain decimals hold from 1e-6 up to just below 1e21, and exponent form is used outside
        /// that range. Negative zero prints as 0.
        /// </summary>
        [Theory]
        [InlineData(100, "100")]
        [InlineData(97.5, "97.5")]
        [InlineData(0.1 + 0.2, "0.30000000000000004")]
        [InlineData(-0.0, "0")]
        [InlineData(0.000001, "0.000001")]
        [InlineData(0.0000001, "1e-7")]
        [InlineData(1.5e-10, "1.5e-10")]
        [InlineData(123456789012345680000.0, "123456789012345680000")]
        [InlineData(1e21, "1e+21")]
        [InlineData(double.NaN, "NaN")]
        [InlineData(double.NegativeInfinity, "-Infinity")]
        public void ToJsStringPrintsLikeJavaScript(double x, string want) => Assert.Equal(want, Js.ToJsString(x));

        [Fact]
        public void WhitespaceIsJavaScriptsSet()
        {
            Assert.Equal("a b", Js.Trim("\u00a0\u3000 a b\n\ufeff"));
            Assert.Equal(new[] { "एक", "दो", "three" }, Js.SplitWords("  एक\u2003दो\r\n\tthree "));
            Assert.Empty(Js.SplitWords(" \t "));
            // Zero-width space stays outside the set, while no-break space, ideographic space,
            // byte order mark and em space above are all inside it.
            Assert.False(Js.IsWs('\u200b'));
        }

        [Fact]
        public void CodePointsKeepSurrogatePairsWhole()
        {
            Assert.Equal(3, Js.CodePointCount("a😀ब"));
            Assert.Equal(new[] { "a", "😀", "ब" }, Js.CodePoints("a😀ब"));
        }
    }
}
