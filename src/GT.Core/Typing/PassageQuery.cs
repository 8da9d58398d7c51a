namespace GT.Core.Typing
{
    /// <summary>What kind of random passage to ask the server for.</summary>
    public class PassageQuery
    {
        public string Key;
        public string Language;
        public int MinWords;
    }
}
