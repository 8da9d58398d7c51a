using System;
using System.Collections.Generic;

namespace GT.Core.Learn
{
    /// <summary>Key ids, layouts and fingers: what each key types on each course keyboard.</summary>
    public static class LearnKeys
    {
        public static IReadOnlyList<string> Fingers => throw new NotImplementedException();

        public static IDictionary<string, string[]> FingerLabel => throw new NotImplementedException();

        public static string FingerOf(string keyId)
        {
            throw new NotImplementedException();
        }

        public static (string Char, string Label, bool Shift) KeyCap(string keyboard, string keyId)
        {
            throw new NotImplementedException();
        }

        public static string KeyName(string keyboard, string keyId)
        {
            throw new NotImplementedException();
        }

        public static (string Code, bool Shift)? KeyFor(string ch, string language)
        {
            throw new NotImplementedException();
        }

        public static string KeyId(string code, bool shift)
        {
            throw new NotImplementedException();
        }

        public static KeyStep Step(string code, bool shift)
        {
            throw new NotImplementedException();
        }

        public static KeyStep ParseKeyId(string id)
        {
            throw new NotImplementedException();
        }

        public static string UnitFor(string keyboard, string code, bool shift)
        {
            throw new NotImplementedException();
        }

        public static IDictionary<string, string> KeyLabels(string keyboard)
        {
            throw new NotImplementedException();
        }

        public static List<TextUnit> LineUnits(string keyboard, string line, bool onePress)
        {
            throw new NotImplementedException();
        }

        public static int ShortcutSteps(string keyboard, string got, List<KeyStep> unitKeys, int at)
        {
            throw new NotImplementedException();
        }
    }
}
