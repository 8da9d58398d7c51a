namespace GT.Core.Typing
{
    /// <summary>One typing rule a test ran under that differs from the exam's.</summary>
    public class RuleChange
    {
        public string Code;
        public string En;
        public string Hi;
    }
}
