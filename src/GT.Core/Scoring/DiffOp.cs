namespace GT.Core.Scoring
{
    /// <summary>One step of the word alignment between the passage and the typed text.</summary>
    public class DiffOp
    {
        public OpKind Kind;
        public string Reason;
        public string Original;
        public string Typed;
    }
}
