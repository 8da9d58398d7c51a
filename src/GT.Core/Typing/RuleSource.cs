using GT.Core.Models;

namespace GT.Core.Typing
{
    /// <summary>An exam variant whose scoring and screen custom practice can copy.</summary>
    public class RuleSource
    {
        public string Key;
        public string Slug;
        public string ShortName;
        public ExamVariant Variant;
    }
}
