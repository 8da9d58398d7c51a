namespace GT.Core.Scoring
{
    /// <summary>How one word of the typed text compares with the passage.</summary>
    public enum OpKind
    {
        Same,
        Wrong,
        Transposed,
        Missing,
        Extra,
    }
}
