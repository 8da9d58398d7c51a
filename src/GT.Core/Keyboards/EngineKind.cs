namespace GT.Core.Keyboards
{
    /// <summary>The kind of mapping a keyboard engine does.</summary>
    public enum EngineKind
    {
        Remington,
    }
}
