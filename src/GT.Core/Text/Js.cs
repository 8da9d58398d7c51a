/*
 * Copies JavaScript's number rounding, number printing and white-space string splitting, so that
 * figures and word counts match the website. ToFixed rounds the exact binary value of the double
 * using BigInteger arithmetic. ToJsString finds the fewest significant digits that read back as
 * the same double, then lays them out by JavaScript's rules. Trim and SplitWords both use IsWs as
 * their test for white space. CodePointCount counts what CodePoints yields, and JsNumber exposes
 * ToFixed as an extension method.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace GT.Core.Text
{
    /// <summary>JavaScript's number and string rules, so that results match the website to the digit.</summary>
    public static class Js
    {
        /// <summary>Math.round: the nearest integer, halves toward +Infinity.</summary>
        public static double Round(double x)
        {
            if (double.IsNaN(x) || double.IsInfinity(x)) return x;
            // Floor, then compare the fraction left over, so halves always go up. Example: 2.5
            // gives 3 and -2.5 gives -2, where Math.Round would give 2 and -2.
            var r = Math.Floor(x);
            return x - r >= 0.5 ? r + 1 : r;
        }

        /// <summary>Number.prototype.toFixed: rounds the exact binary value, halves away from zero.</summary>
        public static string ToFixed(double x, int digits)
        {
            if (double.IsNaN(x)) return "NaN";
            // At 1e21 or above, toFixed prints the number the ordinary way, as JavaScript does.
            if (Math.Abs(x) >= 1e21 || double.IsInfinity(x)) return ToJsString(x);
            var sign = x < 0 ? "-" : "";
            x = Math.Abs(x);
            // Splits the IEEE 754 double into an 11-bit exponent and a 52-bit fraction. Normal
            // numbers gain the implicit leading 1, and subnormals use exponent 1. Subtracting 1075
            // (the bias 1023 plus 52 fraction bits) makes x exactly mant * 2^exp.
            long bits = BitConverter.DoubleToInt64Bits(x);
            int exp = (int)((bits >> 52) & 0x7FF);
            long mant = bits & 0xFFFFFFFFFFFFFL;
            if (exp == 0) exp++; else mant |= 1L << 52;
            exp -= 1075;
            // x = mant * 2^exp; n = round(x * 10^digits), a half going up
            var num = new BigInteger(mant) * BigInteger.Pow(10, digits);
            BigInteger n;
            if (exp >= 0) n = num << exp;
            else
            {
                var den = BigInteger.One << -exp;
                n = BigInteger.DivRem(num, den, out var rem);
                // Rounding works on the exact stored value, so 1.005, which is stored slightly
                // below 1.005, gives "1.00" for two digits.
                if (rem * 2 >= den) n += 1;
            }
            var s = n.ToString(CultureInfo.InvariantCulture);
            if (digits > 0)
            {
                // Zero-pads so that at least one digit stays before the point. Example: n = 5 with
                // 2 digits becomes "005", then "0.05".
                if (s.Length <= digits) s = new string('0', digits + 1 - s.Length) + s;
                s = s.Substring(0, s.Length - digits) + "." + s.Substring(s.Length - digits);
            }
            return sign + s;
        }

        /// <summary>Number-to-string as JavaScript prints it: the shortest digits that read back the same.</summary>
        public static string ToJsString(double x)
        {
            if (double.IsNaN(x)) return "NaN";
            if (double.IsPositiveInfinity(x)) return "Infinity";
            if (double.IsNegativeInfinity(x)) return "-Infinity";
            if (x == 0) return "0";
            var sign = x < 0 ? "-" : "";
            x = Math.Abs(x);
            string digits = null;
            int n = 0;
            // Tries 1 to 17 significant digits. Seventeen digits always read back as the same
            // double, so the loop always sets digits. Example: 0.1 prints as "1E-001" at p = 1,
            // which reads back as 0.1, so digits is "1".
            for (int p = 1; p <= 17; p++)
            {
                var e = x.ToString("E" + (p - 1), CultureInfo.InvariantCulture);
                if (p < 17 && double.Parse(e, CultureInfo.InvariantCulture) != x) continue;
                var at = e.IndexOf('E');
                digits = e.Substring(0, at).Replace(".", "").TrimEnd('0');
                if (digits.Length == 0) digits = "0";
                // n is where the decimal point sits relative to the digits: the exponent plus one.
                // For 0.1 that is 0.
                n = int.Parse(e.Substring(at + 1), CultureInfo.InvariantCulture) + 1;
                break;
            }
            int k = digits.Length;
            string s;
            // Layouts: an integer padded with zeros up to 21 digits, a point inside the digits,
            // leading zeros down to 1e-6, and exponent form otherwise. Example: 0.1 has k = 1 and
            // n = 0, so it takes the third layout, "0.1". 1e21 has n = 22, so it prints as
            // "1e+21".
            if (k <= n && n <= 21) s = digits + new string('0', n - k);
            else if (0 < n && n <= 21) s = digits.Substring(0, n) + "." + digits.Substring(n);
            else if (-6 < n && n <= 0) s = "0." + new string('0', -n) + digits;
            else
            {
                var e = n - 1;
                s = digits.Substring(0, 1) + (k > 1 ? "." + digits.Substring(1) : "") + "e" + (e < 0 ? "-" : "+") + Math.Abs(e);
            }
            return sign + s;
        }

        /// <summary>JavaScript's \s: white space and line terminators.</summary>
        public static bool IsWs(char c) =>
            c == ' ' || (c >= '\t' && c <= '\r') || c == '\u00a0' || c == '\u1680' || (c >= '\u2000' && c <= '\u200a')
            || c == '\u2028' || c == '\u2029' || c == '\u202f' || c == '\u205f' || c == '\u3000' || c == '\ufeff';

        /// <summary>String.prototype.trim.</summary>
        public static string Trim(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            int a = 0, b = s.Length;
            while (a < b && IsWs(s[a])) a++;
            while (b > a && IsWs(s[b - 1])) b--;
            return s.Substring(a, b - a);
        }

        /// <summary>text.trim().split(/\s+/), and no words at all for blank text.</summary>
        public static List<string> SplitWords(string s)
        {
            var words = new List<string>();
            var sb = new StringBuilder();
            foreach (var c in s ?? "")
            {
                // Runs of white space close at most one word, and text that is blank yields an
                // empty list.
                if (!IsWs(c)) { sb.Append(c); continue; }
                if (sb.Length > 0) { words.Add(sb.ToString()); sb.Clear(); }
            }
            if (sb.Length > 0) words.Add(sb.ToString());
            return words;
        }

        /// <summary>[...s].length: characters counted by code point.</summary>
        public static int CodePointCount(string s)
        {
            int n = 0;
            foreach (var _ in CodePoints(s)) n++;
            return n;
        }

        /// <summary>[...s]: the text split by code point, a surrogate pair kept whole.</summary>
        public static IEnumerable<string> CodePoints(string s)
        {
            s ??= "";
            for (int i = 0; i < s.Length; i++)
            {
                // A lone surrogate is yielded on its own as one character.
                if (char.IsHighSurrogate(s[i]) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]))
                {
                    yield return s.Substring(i, 2);
                    i++;
                }
                else yield return s[i].ToString();
            }
        }
    }

    /// <summary>Js.ToFixed in the form `x.ToFixed(n)`.</summary>
    public static class JsNumber
    {
        public static string ToFixed(this double x, int digits) => Js.ToFixed(x, digits);
    }
}
