using System;
using System.Collections.Generic;
using System.IO;
using GT.Core.Models;
using Newtonsoft.Json;

namespace GT.Core.Typing
{
    /// <summary>The warm-up an exam variant offers before the real test.</summary>
    public static class WarmupRules
    {
        private static Dictionary<string, Passage> _passages;

        private static Dictionary<string, Passage> Passages
        {
            get
            {
                if (_passages != null) return _passages;
                using (var stream = typeof(WarmupRules).Assembly.GetManifestResourceStream("GT.Core.warmups.json"))
                using (var reader = new StreamReader(stream))
                    return _passages = JsonConvert.DeserializeObject<Dictionary<string, Passage>>(reader.ReadToEnd());
            }
        }

        /// <summary>The warm-up's length in seconds and its passage, or null when the variant has no warm-up.</summary>
        public static Tuple<double, Passage> For(ExamVariant v)
        {
            if (v?.WarmupSec == null || v.WarmupSec <= 0) return null;
            if (v.Language == null || !Passages.TryGetValue(v.Language, out var passage)) return null;
            return Tuple.Create(v.WarmupSec.Value, passage);
        }
    }
}
