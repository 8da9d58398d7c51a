using System;
using System.Collections.Generic;
using GT.Core.Models;
using GT.Core.Typing;

namespace GT.Core.Content
{
    /// <summary>The numbered instructions shown before a test, written from the exam's rules.</summary>
    public static class Instructions
    {
        public static List<string> Rules(ExamVariant variant, ResolvedUi ui, string keyboard, string passageText, bool helpers, bool onScreen, double? warmupSec)
        {
            throw new NotImplementedException();
        }
    }
}
