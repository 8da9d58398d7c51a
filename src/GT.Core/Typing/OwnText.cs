using System;
using System.Collections.Generic;
using GT.Core.Models;

namespace GT.Core.Typing
{
    /// <summary>The user's own texts: preparing, splitting into parts, ids and storage.</summary>
    public static class OwnText
    {
        public static (string Id, int Part)? ParseOwnId(string passageId)
        {
            throw new NotImplementedException();
        }

        public static bool IsOwnId(string passageId)
        {
            throw new NotImplementedException();
        }

        public static List<string> SplitParts(string text, double size, string unit)
        {
            throw new NotImplementedException();
        }

        public static Passage OwnPassage(OwnTextItem item, List<string> parts, int part)
        {
            throw new NotImplementedException();
        }

        public static PreparedText Prepare(string raw)
        {
            throw new NotImplementedException();
        }

        public static string TitleOf(string text)
        {
            throw new NotImplementedException();
        }

        public static OwnTextItem Make(string title, string text, string language, long nowMs)
        {
            throw new NotImplementedException();
        }

        public static List<OwnTextItem> WithText(List<OwnTextItem> list, OwnTextItem item)
        {
            throw new NotImplementedException();
        }

        public static List<(string Ch, int N)> Untypeable(string text, string keyboard)
        {
            throw new NotImplementedException();
        }

        public static string WithoutWords(string text, List<string> chars)
        {
            throw new NotImplementedException();
        }

        public static List<OwnTextItem> ForStore(List<OwnTextItem> list)
        {
            throw new NotImplementedException();
        }

        public static string Base36(long value)
        {
            throw new NotImplementedException();
        }
    }
}
