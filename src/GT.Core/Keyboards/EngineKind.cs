namespace GT.Core.Keyboards
{
    /// <summary>The kind of mapping a keyboard engine does.</summary>
    public enum EngineKind
    {
        /// <summary>English: the characters of the US layout.</summary>
        Qwerty,
        /// <summary>Hindi InScript, typing Unicode key by key.</summary>
        Inscript,
        /// <summary>Remington (GAIL) keystrokes shown as Unicode Devanagari.</summary>
        Remington,
        /// <summary>Remington keystrokes kept as Kruti Dev legacy text.</summary>
        KrutiDev,
    }
}
