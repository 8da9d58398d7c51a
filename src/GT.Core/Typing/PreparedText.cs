namespace GT.Core.Typing
{
    /// <summary>An own text after preparing: the cleaned text, its language and what was done to it.</summary>
    public class PreparedText
    {
        public string Text;
        public string Language;
        public bool Cut;
        public bool Kruti;
    }
}
