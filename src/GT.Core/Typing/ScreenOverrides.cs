using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GT.Core.Typing
{
    /// <summary>The candidate's own changes to one exam variant's typing screen.</summary>
    public class ScreenOverrides
    {
        public string Look;
        public bool? ShowPassage;
        public bool? HighlightCurrentWord;
        public bool? WordMarks;
        public string Backspace;
        public bool? StopAtLimit;
        public bool? BlockDoubleSpace;

        public static string[] BackspaceChoices => throw new NotImplementedException();

        public bool IsEmpty => throw new NotImplementedException();

        public static string BackspaceLabel(string code)
        {
            throw new NotImplementedException();
        }

        public static ScreenOverrides Clean(ResolvedUi ui, JObject raw)
        {
            throw new NotImplementedException();
        }

        public static List<RuleChange> RulesFromCodes(List<string> codes)
        {
            throw new NotImplementedException();
        }

        public ResolvedUi Apply(ResolvedUi exam)
        {
            throw new NotImplementedException();
        }

        public List<RuleChange> RuleChanges(ResolvedUi exam)
        {
            throw new NotImplementedException();
        }

        public ScreenOverrides Copy()
        {
            throw new NotImplementedException();
        }

        public void DropExamValues(ResolvedUi exam)
        {
            throw new NotImplementedException();
        }

        public JObject ToJson()
        {
            throw new NotImplementedException();
        }
    }
}
