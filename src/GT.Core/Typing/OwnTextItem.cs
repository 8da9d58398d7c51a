namespace GT.Core.Typing
{
    /// <summary>One saved own text and the part the user is on.</summary>
    public class OwnTextItem
    {
        public string Id;
        public string Title;
        public string Text;
        public string Language;
        public int Part;
    }
}
