using System;
using System.Globalization;

namespace GT.Core.Models
{
    /// <summary>Display labels and number formats for exams, languages, keyboards and times.</summary>
    public static class Labels
    {
        /// <summary>The category keys of the catalogue, in the order the lists show them.</summary>
        public static string[] CategoryOrder => new[] { "central", "state", "court", "police" };

        public static string Category(string category, string lang)
        {
            bool hi = lang == "hi";
            switch (category)
            {
                case "central": return hi ? "केंद्र सरकार" : "Central government";
                case "state": return hi ? "राज्य सरकार" : "State government";
                case "court": return hi ? "हाई कोर्ट" : "High courts";
                case "police": return hi ? "पुलिस" : "Police";
                default: return category ?? "";
            }
        }

        public static string Language(string language, string lang = "en")
        {
            bool hi = lang == "hi";
            switch ((language ?? "").ToLowerInvariant())
            {
                case "english": return hi ? "अंग्रेज़ी" : "English";
                case "hindi": return hi ? "हिंदी" : "Hindi";
                default: return language ?? "";
            }
        }

        /// <summary>Whether the language is written in Devanagari (Hindi font, matra insights, no key heat map).</summary>
        public static bool Devanagari(string language)
        {
            return string.Equals(language, "hindi", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The passage-size chip, such as "1,750 keystrokes" or "300 words".</summary>
        public static string PassageSize(ExamVariant variant, string lang)
        {
            bool hi = lang == "hi";
            var spec = variant?.Passage;
            if (spec == null || spec.Size <= 0) return hi ? "पूरा पैसेज" : "Whole passage";
            bool words = spec.Unit == "words";
            string unit = words ? (hi ? "शब्द" : "words") : (hi ? "की-स्ट्रोक" : "keystrokes");
            return IndianNumber(spec.Size) + " " + unit;
        }

        /// <summary>Digits grouped the Indian way: the last three, then pairs (12,34,567).</summary>
        public static string IndianNumber(long n)
        {
            string digits = Math.Abs(n).ToString(CultureInfo.InvariantCulture);
            string head = digits.Length > 3 ? digits.Substring(0, digits.Length - 3) : "";
            string result = digits.Length > 3 ? digits.Substring(digits.Length - 3) : digits;
            while (head.Length > 2)
            {
                result = head.Substring(head.Length - 2) + "," + result;
                head = head.Substring(0, head.Length - 2);
            }
            if (head.Length > 0) result = head + "," + result;
            return (n < 0 ? "-" : "") + result;
        }

        public static string Keyboard(string code)
        {
            switch (code)
            {
                case "qwerty": return "English (QWERTY)";
                case "krutidev": return "Kruti Dev";
                case "mangal-remington": return "Mangal Remington Gail";
                case "mangal-inscript": return "Mangal Inscript";
                default: return code ?? "";
            }
        }

        /// <summary>A countdown as "mm:ss"; a part second counts as a whole one, never below zero.</summary>
        public static string Clock(double seconds)
        {
            long total = (long)Math.Ceiling(Math.Max(0, seconds));
            return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}", total / 60, total % 60);
        }
    }
}
