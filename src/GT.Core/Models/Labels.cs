using System;

namespace GT.Core.Models
{
    /// <summary>Display labels and number formats for exams, languages, keyboards and times.</summary>
    public static class Labels
    {
        public static string[] CategoryOrder => throw new NotImplementedException();

        public static string Category(string category, string lang)
        {
            throw new NotImplementedException();
        }

        public static string Language(string language, string lang = "en")
        {
            throw new NotImplementedException();
        }

        public static bool Devanagari(string language)
        {
            throw new NotImplementedException();
        }

        public static string PassageSize(ExamVariant variant, string lang)
        {
            throw new NotImplementedException();
        }

        public static string IndianNumber(long n)
        {
            throw new NotImplementedException();
        }

        public static string Keyboard(string code)
        {
            throw new NotImplementedException();
        }

        public static string Clock(double seconds)
        {
            throw new NotImplementedException();
        }
    }
}
